/*
 * GameInputHandle pairs an engine control, looked up by its config name, with a one-byte network
 * ID. Input reports a control's up and down changes for an avatar. On the server the avatar
 * handles them directly, and a client sends them as key messages.
 */
using System;

using ScriptingSystem;

namespace CellFactor
{
public class GameInputHandle
{
	public GameInputHandle( string ConfigControlName )
	{
		if( ConfigControlName.Length > 0 && MHelpers.IsDedicated() == false )
		{
			EngineHandleID = MInput.GetControlHandle( ConfigControlName );
		}

		// IDs follow construction order from a shared byte counter, which wraps to 0 after 255 in
		// unchecked arithmetic. An empty name or a dedicated server leaves EngineHandleID at 0,
		// but the handle still takes an ID.
		NetworkHandleID = NetworkHandleIDIncrement;
		NetworkHandleIDIncrement++;
	}
	public static byte NetworkHandleIDIncrement = 0;
	public Int32 EngineHandleID;
	public byte NetworkHandleID = 0;
	public bool LastSentState = false;
}

public class Input
{
	public static void SendControlState( MActor avatar, GameInputHandle Control )
	{
		bool state = MInput.ControlDown(Control.EngineHandleID);

		// Only a change from the last sent state is sent, so holding a control down sends one
		// message.
		if (state != Control.LastSentState)
		{
			SendControlPress( avatar, Control, state );
		}
	}

	public static void SendControlPress( MActor avatar, GameInputHandle Control, bool	isDown )
	{
		Control.LastSentState = isDown;

		if( avatar.MyWorld.IsServer )
		{
			avatar.Server_HandleNetworkKeyInput( isDown, Control.NetworkHandleID );
		}
		else
		{
			MInput.Client_SendKey(Control.NetworkHandleID, isDown);
		}
	}
	
	public static bool ControlDown( GameInputHandle Control )
	{
		return MInput.ControlDown( Control.EngineHandleID );
	}

	public static bool ControlJustPressed( GameInputHandle Control )
	{
		return MInput.ControlJustPressed( Control.EngineHandleID );
	}
}

}
