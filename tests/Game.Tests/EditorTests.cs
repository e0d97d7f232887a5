/*
 * Drives the game in editor mode through GameRun and checks what the editor tools build: physics
 * bodies, shapes, joints, path-data graphs and the text saved into actor properties. StartEditor
 * writes the scene, starts the host and opens the map. The tests then select actors, press toolbar
 * buttons, set property-grid values and click world points, running a few frames after each step
 * so the editor applies it before the next assertion. Find always reads the currently loaded
 * world, so after another Engine.LoadMap it sees that map's actors. Saved data is checked as text
 * records separated by ';' and newlines.
 */
using System.Collections;
using System.IO;
using System.Linq;
using CellFactor;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Three actors at separate points along x; only the RigidActor names a model file, and
        /// StartEditor creates that file.
        /// </summary>
        const string Scene = "<World>"
            + "<Actor Class=\"RigidBodyObject\" Location=\"-6 0 0\" />"
            + "<Actor Class=\"MultiShapeActor\" Location=\"0 0 0\" />"
            + "<Actor Class=\"RigidActor\" Location=\"5 0 0\" ModelFileName=\"Crate.xml\" />"
            + "</World>";

        // Starts the editor and opens the scene, as the editor's File > Open does.
        static GameRun StartEditor(string scene)
        {
            // The scene text is handed to GameRun under the name that Engine.LoadMap opens below.
            GameRun run = new GameRun("Scene.xml", scene);
            // Crate.xml is written as an empty model before the map loads, so the RigidActor's
            // ModelFileName has a file to read.
            Directory.CreateDirectory(Path.Combine(run.Folder, "Media", "Models"));
            File.WriteAllText(Path.Combine(run.Folder, "Media", "Models", "Crate.xml"), "<Model />");
            run.Start("-editor");
            Engine.LoadMap("Scene.xml", true);
            // A few frames let the loaded map settle before tests query it.
            run.Frames(3);
            return run;
        }

        /// <summary>
        /// Because `is T` also matches derived classes, the first match in the world's actor order
        /// wins; null when no actor matches.
        /// </summary>
        static T Find<T>() where T : MActor
        {
            foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
                if (actor is T)
                    return (T)actor;
            return null;
        }

        static void Select(GameRun run, MActor actor)
        {
            // Clearing first leaves only the given actor selected, so grid edits and tool buttons
            // act on it alone.
            MEditor.UnSelectAll();
            MEditor.SelectActor(actor);
            run.Frames(3);
        }

        // Moves the mouse over a world point and clicks there in the editor view (three host lines).
        static void ClickAt(GameRun run, MVector point)
        {
            // The world point is projected to screen coordinates and truncated to ints for the
            // host mouse; press and release each get their own frames.
            MVector screen = MEditor.Project(point);
            MHelpers.HostSetMousePosition((int)screen.x, (int)screen.y);
            run.Frames(3);
            MInput.HostPress("GUIClick");
            run.Frames(3);
            MInput.HostRelease("GUIClick");
            run.Frames(3);
        }

        [Fact]
        public void EditorToolsRebuildPropsShapesFramesAndJoints()
        {
            using (GameRun run = StartEditor(Scene))
            {
                // A physics prop's property change rebuilds its body.
                RigidBodyObject prop = Find<RigidBodyObject>();
                // A new prop starts with a box body.
                Assert.IsType<NxBox>(prop.rigidBody);
                Select(run, prop);
                // CONE is refused, so SetGridProperty returns false; SPHERE is accepted and
                // rebuilds the body as an NxSphere.
                Assert.False(MEditor.SetGridProperty("RigidBodyType", "CONE"));
                Set("RigidBodyType", "SPHERE");
                Assert.IsType<NxSphere>(prop.rigidBody);

                // A multi-shape actor's Box, Sphere, Clone and Remove buttons change its shapes.
                MultiShapeActor multi = Find<MultiShapeActor>();
                Select(run, multi);
                Click("Box");
                Click("Sphere");
                // Box and Sphere add two shapes, and a click offset (1,1,1) from the actor picks
                // one. Clone copies it, giving three shapes. Remove then drops the picked shape,
                // leaving two.
                ClickAt(run, multi.Location + new MVector(1, 1, 1));
                Click("Clone");
                Assert.Equal(3, multi.rigidBody.GetShapes().Count);
                Click("Remove");
                Assert.Equal(2, multi.rigidBody.GetShapes().Count);
                // A shape with no physics shape yet is picked by its world box where it was moved.
                BoxShape loose = new BoxShape(multi);
                // The shape is placed at z=20, and the ray from x=-5 to x=5 at z=20 crosses that
                // place, so CheckRay must use the moved world box.
                loose.UpdateTransform(new MVector(0, 0, 20), new MMatrix());
                loose.Update();
                Assert.True(loose.CheckRay(new MVector(-5, 0, 20), new MVector(5, 0, 20)));

                // A rigid actor's frame gets a box body, and a revolute joint picks that body and
                // the multi-shape actor where they stand, then a limit plane; it keeps its local place.
                RigidActor rigid = Find<RigidActor>();
                Select(run, rigid);
                // Clicking the actor's own location picks its frame, so Box attaches a body to
                // m_Frames[0].
                ClickAt(run, rigid.Location);
                Click("Box");
                FrameRigidBody body = rigid.m_Frames[0].m_LinkedRBody;
                Assert.NotNull(body.m_NxActor);
                // Actor 1 and Actor 2 each take the next world click as a joint end. Add gives the
                // joint its one limit plane.
                Click("Revolute");
                Click("Actor 1");
                ClickAt(run, rigid.Location);
                Click("Actor 2");
                ClickAt(run, multi.Location);
                Click("Add");
                // JointsEditor is found by name in the game assembly. Its static s_CurrentJoint is
                // the joint's editor actor, and that actor's m_Joint is the physics joint.
                MActor jointEditor = (MActor)Member(typeof(RigidActor).Assembly.GetType("JointsEditor"), "s_CurrentJoint");
                MNxJoint joint = (MNxJoint)Member(jointEditor, "m_Joint");
                Assert.Same(body.m_NxActor, joint.Actor1);
                Assert.Same(multi.rigidBody, joint.Actor2);
                Assert.Equal(1, joint.GetNumLimitPlanes());
                // Compared as text; AssertRigidData expects this same place as
                // Location:vector:0,1,0.
                Assert.Equal("0 1 0", jointEditor.Location.ToString());

                // The editor starts with the simulation stopped; Simulate runs it (a pushed prop
                // moves) and stops it again.
                prop.rigidBody.Velocity = new MVector(0, 0, 3);
                // A copy is kept so the later comparison uses the value at this moment.
                MVector start = new MVector(prop.Location);
                run.Frames(3);
                // With the simulation stopped, the velocity moves nothing over three frames.
                Assert.Equal(start.ToString(), prop.Location.ToString());
                Click("Simulate");
                // Click runs three frames of simulation, enough to move the prop more than 0.1.
                Assert.True((prop.Location - start).Length() > 0.1f);
                Click("Simulate");
                MVector stopped = new MVector(prop.Location);
                run.Frames(3);
                Assert.Equal(stopped.ToString(), prop.Location.ToString());

                // Another map opened: the grid shows its own actor, not the old joint.
                File.WriteAllText(Path.Combine(run.Folder, "Media", "Maps", "Second.xml"), "<World><Actor Class=\"RigidBodyObject\" /></World>");
                Engine.LoadMap("Second.xml", true);
                run.Frames(3);
                // After the new map loads, the grid holds nothing from the old one until an actor
                // is selected.
                Assert.Null(MEditor.GeneralPropertyGrid.SelectedObject);
                Select(run, Find<RigidBodyObject>());
                Assert.IsType<RigidBodyObject>(MEditor.GeneralPropertyGrid.SelectedObject);
            }
        }

        [Fact]
        public void PathDataToolsRunTheirStepsAndSaveTheGraph()
        {
            string scene = "<World><Actor Class=\"KynapsePathDataGenerator\" /><Actor Class=\"KynapsePathDataEditor\" /></World>";
            using (GameRun run = StartEditor(scene))
            {
                // Start runs graph generation; ten frames give it time before the map builder
                // reports completion.
                Click("Start");
                run.Frames(10);
                MKynapseMapBuilder builder = (MKynapseMapBuilder)MKynapseAI.GetService(WorldServices.MAP_BUILDER);
                Assert.True(builder.IsGraphGenCompleted());

                MEditor.SelectActorOfClass("KynapsePathDataEditor");
                string file = Path.Combine(run.Folder, "pathdata.pdl");
                // Pointing GraphPath into the run folder makes Save write the file read below.
                Set("GraphPath", file);
                // Two vertices (indices 0 and 1) and one edge between them are checked as "vertex
                // 1 " and "edge 0 1".
                Click("Add Vertex");
                Click("Add Vertex");
                Click("Add Edge");
                Click("Save");
                string saved = File.ReadAllText(file);
                Assert.Contains("vertex 1 ", saved);
                Assert.Contains("edge 0 1", saved);
            }
        }

        [Fact]
        public void ShapesBodiesAndJointsSurviveSavingLoadingAndCopying()
        {
            // Adds a fourth actor at z=8 by replacing the closing tag.
            string scene = Scene.Replace("</World>", "<Actor Class=\"NetMultiShapeActor\" Location=\"0 0 8\" /></World>");
            using (GameRun run = StartEditor(scene))
            {
                MultiShapeActor multi = Find<MultiShapeActor>();
                Select(run, multi);
                Click("Box");
                Click("Sphere");
                NetMultiShapeActor net = Find<NetMultiShapeActor>();
                Select(run, net);
                Click("Capsule");
                RigidActor rigid = Find<RigidActor>();
                Select(run, rigid);
                ClickAt(run, rigid.Location);
                Click("Box");
                Click("Revolute");
                Click("Actor 1");
                ClickAt(run, rigid.Location);
                // Both limits are negative; AssertRigidData checks that they keep their sign
                // through copying and reloading.
                Set("Low_Value", "-60");
                Set("High_Value", "-10");

                // The editor's Copy (Clone) gives the same shapes (kept relative to the actor), bodies
                // and joint.
                string[] saved = { multi.ShapesData, net.ShapesData, rigid.Data };
                MActor[] copies = new MActor[3];
                MActor[] sources = { multi, net, rigid };
                for (int i = 0; i < 3; i++)
                {
                    Select(run, sources[i]);
                    Click("EditToolBar/Copy");
                    // After Copy the editor selects the new actor.
                    copies[i] = MEditor.SelectedActor;
                    Assert.NotSame(sources[i], copies[i]);
                }
                Assert.Equal(saved[0], ((MultiShapeActor)copies[0]).ShapesData);
                Assert.Equal(2, ((MultiShapeActor)copies[0]).rigidBody.GetShapes().Count);
                Assert.Equal(saved[1], ((NetMultiShapeActor)copies[1]).ShapesData);
                AssertRigidData(((RigidActor)copies[2]).Data);

                // Saving writes the texts into the scene; loading reads them back (LF line ends here).
                Assert.Contains("\n", saved[0]);
                // Xml escapes markup characters and writes line breaks as &#10; and &#13;. XML
                // attribute normalization would turn raw line breaks into spaces and break the
                // newline-separated records.
                File.WriteAllText(Path.Combine(run.Folder, "Media", "Maps", "Saved.xml"), "<World>"
                    + "<Actor Class=\"MultiShapeActor\" ShapesData=\"" + Xml(saved[0]) + "\" />"
                    + "<Actor Class=\"NetMultiShapeActor\" Location=\"0 0 8\" ShapesData=\"" + Xml(saved[1]) + "\" />"
                    + "<Actor Class=\"RigidActor\" Location=\"5 0 0\" ModelFileName=\"Crate.xml\" Data=\"" + Xml(saved[2]) + "\" />"
                    + "<Actor Class=\"NetRigidBodyInstance\" Location=\"0 0 -8\" />"
                    + "<Actor Class=\"NetRigidBodyInstance\" Location=\"5 0 -8\" AllowSimulationReset=\"false\" /></World>");
                Engine.LoadMap("Saved.xml", true);
                run.Frames(3);
                Assert.Equal(2, Find<MultiShapeActor>().rigidBody.GetShapes().Count);
                Assert.Contains("CapsuleShape", Find<NetMultiShapeActor>().ShapesData);
                AssertRigidData(Find<RigidActor>().Data);

                // A simulation reset puts back only the prop whose own setting allows it.
                NetRigidBodyInstance[] props = GameCore.Game.LoadedWorld.MActors.OfType<NetRigidBodyInstance>().ToArray();
                // Each prop is raised by 3 in y before the reset.
                foreach (NetRigidBodyInstance prop in props)
                    prop.Location = prop.Location + new MVector(0, 3, 0);
                // The first prop returns to 0 0 -8; the second keeps its raised 5 3 -8.
                GameCore.Game.ResetSimulation();
                Assert.Equal("0 0 -8", props[0].Location.ToString());
                Assert.Equal("5 3 -8", props[1].Location.ToString());
            }
        }

        [Fact]
        public void JointRecordsKeepNegativeLimitsAndValuesHoldingSeparators()
        {
            using (GameRun run = StartEditor(Scene))
            {
                RigidActor rigid = Find<RigidActor>();
                Select(run, rigid);
                ClickAt(run, rigid.Location);
                Click("Box");
                Click("Spherical");
                Click("Actor 1");
                ClickAt(run, rigid.Location);
                Click("Actor 2");
                ClickAt(run, Find<MultiShapeActor>().Location);
                // Two Adds give the two limit planes checked in the Data below.
                Click("Add");
                Click("Add");
                Set("Low_Value", "-1");
                Set("High_Value", "-0.5");
                // A name holding the record separator ends that record early.
                Set("Name", "Hinge|Door");

                // Copy Joint clones the limits, both below zero.
                Click("Copy Joint");
                // The grid now holds the clone. Its type is not referenced here, so its limits are
                // read by reflection.
                object copy = MEditor.GeneralPropertyGrid.SelectedObject;
                Assert.Equal(-1.0f, (float)copy.GetType().GetProperty("Low_Value").GetValue(copy, null));
                Assert.Equal(-0.5f, (float)copy.GetType().GetProperty("High_Value").GetValue(copy, null));

                // The two limit planes, one line each, and the limits survive the actor's Data.
                run.Frames(2);
                Select(run, rigid);
                // CopySelected gives a new RigidActor, so Data is checked on a rebuilt actor
                // rather than the edited one.
                RigidActor loaded = (RigidActor)MEditor.CopySelected();
                run.Frames(3);
                string data = loaded.Data;
                // Each plane is written as one line ending in a newline, and the list ends with
                // ';'.
                Assert.Contains("LimitPlanesData:string:0,3,0 0,-1,0\n0,3,0 0,-1,0\n;", data);
                Assert.Matches("SphericalJoint;\n[0-9]+;\n-2;", data);
                Assert.Contains("High_Value:float:-0.5;", data);
                // Exactly two records carry -0.5: the joint and its Copy Joint clone.
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(data, "High_Value:float:-0.5;").Count);
            }
        }

        /// <summary>
        /// Shared by the copied and the reloaded RigidActor: a box body, then a revolute joint
        /// record with its local place and both negative limits.
        /// </summary>
        static void AssertRigidData(string data)
        {
            Assert.Contains("BoxRigidBody;", data);
            Assert.Matches("RevoluteJoint;\n[0-9]+;\n-1;\nLocation:vector:0,1,0;", data);
            Assert.Contains("Low_Value:float:-60;", data);
            Assert.Contains("High_Value:float:-10;", data);
        }

        static string Xml(string text)
        {
            // SecurityElement.Escape handles <, >, &, quotes and apostrophes; line breaks become
            // character references.
            return System.Security.SecurityElement.Escape(text).Replace("\n", "&#10;").Replace("\r", "&#13;");
        }

        // A toolbar button or a grid property, then the frames the host runs after a line.
        static void Click(string button)
        {
            // The button name is the failure message, so a missing button is named in the test
            // output.
            Assert.True(MEditor.ClickToolButton(button), button);
            Engine.Frames(3);
        }

        static void Set(string name, string value)
        {
            // False when the property is missing or refuses the value, as CONE does above.
            Assert.True(MEditor.SetGridProperty(name, value), name);
            Engine.Frames(3);
        }

        // A field of an object, or a static field of a type (for the game's internal classes).
        static object Member(object target, string name)
        {
            // A Type target reads a static field with a null instance. GetField with only a name
            // finds public fields only.
            System.Type type = target as System.Type ?? target.GetType();
            return type.GetField(name).GetValue(target is System.Type ? null : target);
        }
    }
}
