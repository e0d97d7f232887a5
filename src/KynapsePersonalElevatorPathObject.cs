/*
 * Lets an AI agent ride a personal elevator as a path object. GoTo is polled repeatedly and walks
 * the single reserving agent through waiting for the lift at the bottom, reaching its platform,
 * sending it up and riding until it stops at the top. Only one agent holds the lift at a time;
 * other agents get not-arrived and can free a stale reservation. UpdateEdgeInGraph binds the lift
 * to graph edges running from the vertex nearest its lower level to the vertex nearest its upper
 * level.
 */
using ScriptingSystem;
using CellFactor;
using AI;

//
// This is the right hand configuration, which
// means that the Z axis comes out of the screen 
// towards the viewer.
//
//           Y
//           |
//           |
//D-----------------------------A X (to the right)
//           |
//           |
//           |
//           C
//

public class KynapsePersonalElevatorPathObject : MKynapsePathObject
{
	//
	// The client state
	//

	enum ElevatorClientState
	{
		CLIENT_STATE_UNDEFINED,
		CLIENT_STATE_WAITUP,
		CLIENT_STATE_WAITDOWN,
		CLIENT_STATE_TRANSITDOWN,
		CLIENT_STATE_TRANSITUP
	}
	private const float PLATFORM_VERTICALOFFSET = 1.0f;		
	private const float PLATFORM_DISTANCE = 0.3f;

	// Current client, null if free for use        
	private MKynapseEntity m_currentClient = null;

	// Client state
	private ElevatorClientState m_clientState;

	// PersonalElevator
	private PersonalElevator m_gameEngineLift;
	/// <summary>
	/// Time of the holder's last GoTo call; another agent may clear the reservation once it is more
	/// than 7 seconds old.
	/// </summary>
	private float LastUseTime;

	//
	// Constructor
	//
	public KynapsePersonalElevatorPathObject(MKynapseEntityDefinition def, MActor actor, uint mask)
		: base(def, actor, mask)
	{
		m_gameEngineLift = (PersonalElevator)actor;
		m_clientState = ElevatorClientState.CLIENT_STATE_UNDEFINED;
	}

	//
	// GoTo
	//
	public override bool GoTo(MKynapseEntity bot, MVector dest, MKynapseAction action, ref bool hasArrived,
        ref MVector targetPoint)
	{
		MVector NewDest = new MVector();
		NewDest = bot.Position;
		// Take care of local moves
		NewDest.y += 10;

        // A free lift is reserved by the first caller, and the holder refreshes LastUseTime on
        // every call.
        if (m_currentClient == null || m_currentClient == bot)
		{
			m_currentClient = bot;
			LastUseTime = MHelpers.Seconds;

			//
			// We have input priority on the elevator
			//
			if (m_clientState == ElevatorClientState.CLIENT_STATE_UNDEFINED)
			{
				m_clientState = ElevatorClientState.CLIENT_STATE_WAITDOWN;
			}


			if (m_clientState == ElevatorClientState.CLIENT_STATE_TRANSITUP)
			{
				// The ride ends only once the lift is up and no longer moving. The reservation and
				// state are then reset for the next agent.
				if (m_gameEngineLift.IsUp() == true &&
					m_gameEngineLift.IsElevatorWorking() == false)
				{
					hasArrived = true;
					m_currentClient = null;
					m_clientState = ElevatorClientState.CLIENT_STATE_UNDEFINED;
					return (true);
				}
				else
				{
					hasArrived = false;
					return (true);
				}
			}

			else if (m_clientState == ElevatorClientState.CLIENT_STATE_WAITDOWN)
			{
				if (m_gameEngineLift.IsDown() == true &&
					m_gameEngineLift.IsElevatorWorking() == false)
				{
					MVector newTarget = new MVector();
					// The target is the platform frame's position, read from row m3 of its
					// combined matrix, then raised by PLATFORM_VERTICALOFFSET.
					m_gameEngineLift.m_ElevatorModelFrame.CombinedTransformationMatrix.m3.Copy(newTarget);


					// Add a offset based on the platform height.
					newTarget.y += PLATFORM_VERTICALOFFSET;

					targetPoint = newTarget;
					hasArrived = false;

					// Distance is compared with PLATFORM_DISTANCE squared (0.09). While the agent
					// is farther, targetPoint guides it on, and GoTo returns false.
					float distance = AIHelpers.GetDistance2D(targetPoint, bot.Position);

					// If we are close enough, call the elevate, otherwise
					// move closer to the elevator trigger.
					if(distance < PLATFORM_DISTANCE * PLATFORM_DISTANCE)
					{
						m_gameEngineLift.ElevatorUp();
						m_clientState = ElevatorClientState.CLIENT_STATE_TRANSITUP;

						return (false);
					}
                    else
                    {
                        // Only a host of this bot type jumps while approaching the platform.
                        if (bot.m_host is KynapseHSBot)
                        {
                            // Try to jump
                            ((PlayerBase)bot.m_host).Jump();
                        }
                    }

					return (false);
				}
				else if (m_gameEngineLift.IsUp() == true &&
					m_gameEngineLift.IsElevatorWorking() == true)
				{
					// If the lift is already up and moving, the agent switches to the riding
					// state, so later calls wait for the lift to stop at the top.
					hasArrived = false;
					m_clientState = ElevatorClientState.CLIENT_STATE_TRANSITUP;
					return (true);
				}
				else
				{
					hasArrived = false;
					return (true);
				}
			}
        }

        else if (m_currentClient != null)
        {
			// A non-holder clears the reservation when the holder has been silent for over 7
			// seconds or its host is dead. The caller itself only reserves the lift on a later
			// call.
			if (MHelpers.Seconds - LastUseTime > 7
                || (m_currentClient.m_host is PlayerBase && ((PlayerBase)m_currentClient.m_host).IsDead()))
            {
                m_currentClient = null;
                m_clientState = ElevatorClientState.CLIENT_STATE_UNDEFINED;
            }

        }

        // Never arrived until proven otherwise
        hasArrived = false;
        return (true);
	}

	#region Updation

	//
	// UpdateEdgeInGraph
	//
	public override bool UpdateEdgeInGraph(MKynapseSpatialGraph graph)
	{
		// The lower level is the platform's position, and the upper level adds GetElevatorUpLevel
		// to its height.
		MVector lowerLevel = new MVector(m_gameEngineLift.m_ElevatorModelFrame.CombinedTransformationMatrix.m3);
		MVector higherLevel = new MVector(lowerLevel);
		higherLevel.y += m_gameEngineLift.GetElevatorUpLevel();

		MKynapseVertex vertexDown = MKynapseAI.FindNearestVertex(graph, lowerLevel,
				false, false);

		MKynapseVertex vertexUp = MKynapseAI.FindNearestVertex(graph, higherLevel,
				false, false);

		bool bLinked = false;

		for (uint i = 0; i < vertexDown.GetOutEdgeCount(); i++)
		{
            MKynapseEdge edge = vertexDown.GetNthOutEdge(i);

			// Every out-edge of the lower vertex that ends exactly at the upper vertex's position
			// is linked to this object.
			if (edge.GetEnd().GetPosition().Cmp(vertexUp.GetPosition()) == true)
			{
				LinkEdge(graph, edge);

				bLinked = true;
			}
		}

		if (!bLinked)
		{
            // Don't necessarily need this edge
			return (false);
		}

		return (false);
	}

	#endregion

	#region Input
	//
	// GetInput
	//
	public override bool GetInput()
	{
		// Always reports true.
		return (true);
	}
	#endregion

}
