/*
 * Lets an AI bot ride a BigElevator from its bottom to its top as part of a path. One bot at a
 * time claims the lift. Its repeated GoTo calls move through states: waiting at the bottom until
 * the lift is down and idle, steering onto the platform, calling ElevatorUp when close, then
 * waiting until the lift is up and idle, which reports arrival and frees the claim. Other bots
 * calling meanwhile only free a stale claim. UpdateEdgeInGraph links the graph edges running from
 * the vertex nearest the lift's bottom to the vertex nearest its top.
 */
using System.Windows.Forms;
using ScriptingSystem;
using CellFactor;

public class KynapseBigElevatorPathObject : MKynapsePathObject
{
        enum ElevatorClientState
        {
            CLIENT_STATE_UNDEFINED,
            CLIENT_STATE_WAITUP,
            CLIENT_STATE_WAITDOWN,
            CLIENT_STATE_TRANSITDOWN,
            CLIENT_STATE_TRANSITUP,
        }
	
        /// <summary>
        /// The target point is raised this much above the platform position. A bot counts as on the
        /// platform within this horizontal distance.
        /// </summary>
        const float PLATFORM_VERTICALOFFSET=1.0f;
        const float PLATFORM_DISTANCE=1.0f;
	
        public KynapseBigElevatorPathObject(MKynapseEntityDefinition def, MActor actor, uint mask):base(def,actor,mask)
        {
            // The cast throws if the actor is not a BigElevator.
            this.m_gameEngineLift = (BigElevator)actor;            
            this.m_clientState=ElevatorClientState.CLIENT_STATE_UNDEFINED;

        }
		
        /// <summary>
        /// The only path that returns false is at the bottom with the lift idle and the bot not yet
        /// on the platform, and it sets targetPoint. Every other path returns true, with hasArrived
        /// true only when the ride ends.
        /// </summary>
        public override bool GoTo(MKynapseEntity bot, MVector dest, MKynapseAction action, ref bool hasArrived, ref MVector targetPoint)
        {
            MVector sourcePosition = bot.Position;

            MVector dummy = bot.Position;
            dummy.y += 10.0f;
			
            // Each call from the owning bot renews LastUseTime, which keeps its claim from being
            // treated as stale.
            if( (this.m_currentClient == null) || (this.m_currentClient == bot) )
            {
                this.m_currentClient = bot;
                this.LastUseTime = MHelpers.Seconds;
                if(this.m_clientState == ElevatorClientState.CLIENT_STATE_UNDEFINED)
                {
                    this.m_clientState = ElevatorClientState.CLIENT_STATE_WAITDOWN;
                }
				
                if(this.m_clientState == ElevatorClientState.CLIENT_STATE_TRANSITUP)
                {
                    // Waiting for the Bigelevator to reach the top.
                    if(m_gameEngineLift.IsUp() && !m_gameEngineLift.IsElevatorWorking())
                    {
                        hasArrived=true;

                        this.m_currentClient = null;
                        this.m_clientState=ElevatorClientState.CLIENT_STATE_UNDEFINED;
                        return true;
                    } else
                    {
                        hasArrived=false;
                        return true;
                    }
                    
                } else
                    if(this.m_clientState == ElevatorClientState.CLIENT_STATE_WAITDOWN )
                {
                    // Takes the platform position from the frame's combined matrix m3 and measures
                    // only the horizontal distance. For example, a bot 0.6 units away is below
                    // 1.0, so the lift is sent up.
                    if(m_gameEngineLift.IsDown() && !m_gameEngineLift.IsElevatorWorking()) 
                    {
                        MVector UpPoint = new MVector();
                        m_gameEngineLift.m_ElevatorModelFrame.CombinedTransformationMatrix.m3.Copy(UpPoint);

                        UpPoint.y += PLATFORM_VERTICALOFFSET;
                        targetPoint = UpPoint;

                        hasArrived = false;

                        float dist = AI.AIHelpers.GetDistance2D(targetPoint,bot.Position);

                        if(dist < PLATFORM_DISTANCE)
                        {
                            m_gameEngineLift.ElevatorUp();
                            this.m_clientState = ElevatorClientState.CLIENT_STATE_TRANSITUP;
                            return true;
                        }

                        return false;
                    } else
                        if(m_gameEngineLift.IsUp() && m_gameEngineLift.IsElevatorWorking()) 
                    {
                        hasArrived = false;
                        this.m_clientState = ElevatorClientState.CLIENT_STATE_TRANSITUP;
                        return true;
                    } else
                    {
                        hasArrived = false;
                        return true;
                    }
                }
            } else
                // Test if the owner has clost the call 
                if(this.m_currentClient != null)
            {
                // Frees the claim after more than 7 seconds without a call from its owner, or once
                // the owner's player is dead. The bot calling now still gets hasArrived false and
                // can claim the lift on its next call.
                if(((MHelpers.Seconds - this.LastUseTime) > MAX_WAITING_TIME) || ((m_currentClient.m_host is PlayerBase) && (((PlayerBase)m_currentClient.m_host).IsDead())  ))
                {
                    this.m_currentClient = null;
                    this.m_clientState=ElevatorClientState.CLIENT_STATE_UNDEFINED;
                }
				
            }

            hasArrived=false;
            return true;
        }
		
        const float MAX_WAITING_TIME=7.0f;
		
        private MKynapseEntity m_currentClient;
        private ElevatorClientState m_clientState;
        private BigElevator m_gameEngineLift;

        private float LastUseTime;
		
        public override bool UpdateEdgeInGraph(MKynapseSpatialGraph graph) 
        {
            // The top point is the bottom position raised by the lift's up level. Both are snapped
            // to the nearest graph vertex.
            MVector bottom = new MVector((this.m_gameEngineLift.m_ElevatorModelFrame.CombinedTransformationMatrix.m3));
            MVector top = new MVector(bottom);

            top.y += m_gameEngineLift.GetElevatorUpLevel();

            MKynapseVertex vertBottom = MKynapseAI.FindNearestVertex(graph,bottom, false,false);
            MKynapseVertex vertTop = MKynapseAI.FindNearestVertex(graph,top, false, false);

            bool oneNewEdge = false;

            for (uint nOutEdge = 0; nOutEdge < vertBottom.GetOutEdgeCount(); nOutEdge++) 
            {
                MKynapseEdge outEdge = vertBottom.GetNthOutEdge(nOutEdge);
                // Every out-edge from the bottom vertex that ends at the top vertex's position is
                // linked. The method returns false whatever is found.
                if (outEdge.GetEnd().GetPosition().Cmp(vertTop.GetPosition())) 
                {
                    this.LinkEdge(graph,outEdge);
                    oneNewEdge=true;
                }
            }

            return (false);
        }

        public override bool GetInput() {
            return (true);
        }




}
