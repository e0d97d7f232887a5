using System.IO;
using CellFactor;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    public class EditorTests
    {
        const string Scene = "<World>"
            + "<Actor Class=\"RigidBodyObject\" Location=\"-6 0 0\" />"
            + "<Actor Class=\"MultiShapeActor\" Location=\"0 0 0\" />"
            + "<Actor Class=\"RigidActor\" Location=\"5 0 0\" ModelFileName=\"Crate.xml\" />"
            + "</World>";

        // Starts the editor and opens the scene, as the editor's File > Open does.
        static GameRun StartEditor(string scene)
        {
            GameRun run = new GameRun("Scene.xml", scene);
            Directory.CreateDirectory(Path.Combine(run.Folder, "Media", "Models"));
            File.WriteAllText(Path.Combine(run.Folder, "Media", "Models", "Crate.xml"), "<Model />");
            run.Start("-editor");
            Engine.LoadMap("Scene.xml", true);
            run.Frames(2);
            return run;
        }

        static T Find<T>() where T : MActor
        {
            foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
                if (actor is T)
                    return (T)actor;
            return null;
        }

        static void Select(GameRun run, MActor actor)
        {
            MEditor.UnSelectAll();
            MEditor.SelectActor(actor);
            run.Frames(2);
        }

        // Moves the mouse over a world point and clicks there in the editor view.
        static void ClickAt(GameRun run, MVector point)
        {
            MVector screen = MEditor.Project(point);
            MHelpers.HostSetMousePosition((int)screen.x, (int)screen.y);
            MInput.HostPress("GUIClick");
            run.Frames(2);
            MInput.HostRelease("GUIClick");
            run.Frames(1);
        }

        [Fact]
        public void EditorToolsRebuildPropsShapesFramesAndJoints()
        {
            using (GameRun run = StartEditor(Scene))
            {
                // A physics prop's property change rebuilds its body.
                RigidBodyObject prop = Find<RigidBodyObject>();
                Assert.IsType<NxBox>(prop.rigidBody);
                Select(run, prop);
                Assert.True(MEditor.SetGridProperty("RigidBodyType", "SPHERE"));
                Assert.IsType<NxSphere>(prop.rigidBody);

                // A multi-shape actor's Box, Sphere, Clone and Remove buttons change its shapes.
                MultiShapeActor multi = Find<MultiShapeActor>();
                Select(run, multi);
                Click("Box");
                Click("Sphere");
                ClickAt(run, multi.Location + new MVector(1, 1, 1));
                Click("Clone");
                Assert.Equal(3, multi.rigidBody.GetShapes().Count);
                Click("Remove");
                Assert.Equal(2, multi.rigidBody.GetShapes().Count);

                // A rigid actor's frame gets a box body, and a revolute joint picks that body and
                // the multi-shape actor, then a limit plane.
                RigidActor rigid = Find<RigidActor>();
                Select(run, rigid);
                ClickAt(run, rigid.Location);
                Click("Box");
                FrameRigidBody body = rigid.m_Frames[0].m_LinkedRBody;
                Assert.NotNull(body.m_NxActor);
                Click("Revolute");
                run.Frames(2);
                Click("Actor 1");
                ClickAt(run, rigid.Location);
                Click("Actor 2");
                ClickAt(run, multi.Location);
                Click("Add");
                MNxJoint joint = (MNxJoint)Member(Member(typeof(RigidActor).Assembly.GetType("JointsEditor"), "s_CurrentJoint"), "m_Joint");
                Assert.Same(body.m_NxActor, joint.Actor1);
                Assert.Same(multi.rigidBody, joint.Actor2);
                Assert.Equal(1, joint.GetNumLimitPlanes());
            }
        }

        [Fact]
        public void PathDataToolsRunTheirStepsAndSaveTheGraph()
        {
            string scene = "<World><Actor Class=\"KynapsePathDataGenerator\" /><Actor Class=\"KynapsePathDataEditor\" /></World>";
            using (GameRun run = StartEditor(scene))
            {
                Click("Start");
                run.Frames(10);
                MKynapseMapBuilder builder = (MKynapseMapBuilder)MKynapseAI.GetService(WorldServices.MAP_BUILDER);
                Assert.True(builder.IsGraphGenCompleted());

                MEditor.SelectActorOfClass("KynapsePathDataEditor");
                string file = Path.Combine(run.Folder, "pathdata.pdl");
                Assert.True(MEditor.SetGridProperty("GraphPath", file));
                Click("Add Vertex");
                Click("Add Vertex");
                Click("Add Edge");
                Click("Save");
                string saved = File.ReadAllText(file);
                Assert.Contains("vertex 1 ", saved);
                Assert.Contains("edge 0 1", saved);
            }
        }

        static void Click(string button)
        {
            Assert.True(MEditor.ClickToolButton(button), button);
        }

        // A field of an object, or a static field of a type (for the game's internal classes).
        static object Member(object target, string name)
        {
            System.Type type = target as System.Type ?? target.GetType();
            return type.GetField(name).GetValue(target is System.Type ? null : target);
        }
    }
}
