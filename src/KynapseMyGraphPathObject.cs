/*
 * Sets up an invisible, non-exported helper actor that creates and registers a graph path object.
 * That object scans the world's actors a slice per tick and feeds large enough breakable objects,
 * vehicles and destroyables to GetInputEx as possible graph nodes. Its cost check rejects edges
 * tied to vehicles or to actors heavier than AssaultRifle.MaximumHoldingMass. m_currentActorIndex
 * keeps the scan position between ticks, so the scan cycles through the whole actor list.
 */
using ScriptingSystem;
using CellFactor;
using System.Windows.Forms;

// simple path object with its own actor
class KynapseMyGraphPathActor : MActor
{
    MKynapseMyGraphPathObjectEx m_PathObject;

    public KynapseMyGraphPathActor(MWorld world) : base(world)
    {
        IsHidden = true;
        GhostObject = true;
        Exportable = false;
        
        // The field is still unset at this point, so this block runs on every construction.
        if (m_PathObject == null) 
        {
			
			MKynapseEntityDefinition def = MKynapseAI.GetEntityDefinition("PathObject");
			// Without a "PathObject" definition nothing is registered, and m_PathObject stays
			// null.
			if (def != null) 
			{
                Name = "MyPathObject";
				m_PathObject = new MKynapseMyGraphPathObjectEx(def,this,MKynapseAI.GetDefaultMask());
				MKynapseAI.AddPathObject(m_PathObject);
			}
		}
	}

    protected override void DisposeResources()
    {
        // Balances the AddPathObject call in the constructor.
        MKynapseAI.RemovePathObject(m_PathObject, false);

        base.DisposeResources();
    }
	
}


/* Example of a MyGraph path object : destroyable boxes can be graph nodes
 * if it is possible :
 * - to stand on it
 * and
 * - to go to another box on top of that box
 */
public class MKynapseMyGraphPathObjectEx : MKynapseMyGraphPathObject
{
    /// <summary>
    /// An actor is skipped only if all three box sides are under 0.3. A 0.2 × 0.2 × 1 box is still
    /// processed.
    /// </summary>
    const float MIN_DIMENSION = 0.3f;

    public MKynapseMyGraphPathObjectEx(MKynapseEntityDefinition def,MActor actor,uint mask) : base(def,actor,mask)
	{
	}

    /// <summary>
    /// Kept between calls, so each tick continues the round-robin where the last one stopped.
    /// </summary>
    int m_currentActorIndex;

    public override bool GetInput()
    {
        // needed for a good behavior of AIH.UpdateIfInputChanged
        ResetNbNewEdges();
        
        if(this.CanGetInput()) 
        {
            // treat 100 worldobjects at each tick
            int nbActors = GameCore.Game.LoadedWorld.MActors.Count;
            if(nbActors == 0) 
            {
                return true;
            }

            int remainingActors=nbActors;
            int maxActorNumToTreat = 100;
            int maxNbNodesToAdd = 10;

            // Visits at most nbActors actors per call. The two budgets change only through
            // GetInputEx by reference, so skipped actors use up only remainingActors.
            while(maxNbNodesToAdd > 0 && maxActorNumToTreat > 0 && --remainingActors >= 0)
            {
                // The index is advanced before use and reduced modulo the current count, so it
                // stays in range even if the actor list has shrunk.
                m_currentActorIndex = (m_currentActorIndex+1) % nbActors;

                MActor actor = (MActor)GameCore.Game.LoadedWorld.MActors[m_currentActorIndex];
                if(actor == null) {
                    continue;
                }

                if(actor is PlayerBase) 
                {
                    continue;
                }

                if(
                    (actor is BreakableObject) ||
                    (actor is Vehicle) ||
                    (actor is Destroyable))
                {

                    if (!actor.GhostObject && (actor.MyModel != null)) 
                    { 
                        MBBox bbox = actor.MyModel.GetWorldBBox();

                        float xSize = bbox.Max.x - bbox.Min.x;
                        float ySize = bbox.Max.y - bbox.Min.y;
                        float zSize = bbox.Max.z - bbox.Min.z;

                        if((xSize < MIN_DIMENSION) && (ySize < MIN_DIMENSION) && (zSize < MIN_DIMENSION))
                        {
                            continue;
                        }


                        GetInputEx(actor, ref maxActorNumToTreat,ref maxNbNodesToAdd);
                    }
                }
            }
        }
        // Changes are reported only when this pass added edges.
        if(GetNbNewEdges() > 0) { 
            FeedbackChanges();
        }

            
        return true;
    }
    
    /// <summary>
    /// Returning false rejects the edge. The vehicle test needs no null check, because `is` is
    /// false for null.
    /// </summary>
    public override bool GetCost(MKynapseEntity bot,MKynapseEdge edge,MKynapseConstraint constraint,ref float cost)
    {
        // limit on weight < RIFLE.MaximumHoldinMass
        MActor linkedActor = GetLinkedActor(edge,GameCore.Game.LoadedWorld);

        if (linkedActor != null) 
        {
            if(linkedActor.mass > AssaultRifle.MaximumHoldingMass) 
            {
                return(false);
            }
        }

        if(linkedActor is Vehicle) 
        {
            return(false);
        }
                
        return GetCostEx(bot,edge,constraint,ref cost);
    }
}
