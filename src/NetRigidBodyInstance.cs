#region Using statements

using System;
using ScriptingSystem;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
#endregion

#region Disable Warnings
#pragma warning disable 0108
#pragma warning disable 0109
#region PropertyGrid warnings
#pragma warning disable 1591 // description
#pragma warning disable 0659 // overide GetHashCode
#pragma warning disable 0661 // overide GetHashCode
#pragma warning disable 0660 // overide Equals test
#endregion
#endregion


[Browsable(true)]
[Localizable(false)]
public class NetRigidBodyInstance : NetRigidBody
{
    // message IDs start at 60 to allow for additional messages within subclasses

    // Enter your new message IDs here:
    protected const byte MSGID_NETRIGIDBODYINSTANCE_MODELFILENAME = 60;

    #region ScriptProperties

    /// <summary>
    /// Model XML file name.
    /// </summary>
    protected string m_ModelXMLFileName = "";
    [DescriptionAttribute("Prefab XML Model file located in the Models subdirectory.")]
    [EditorAttribute(typeof(FileNameEditor), typeof(UITypeEditor))]
    public virtual string ModelXMLFileName
    {
        get { return m_ModelXMLFileName; }
        set 
        {
            // relative directories don't work with the builder because it's a separate app
            value = value.Substring(value.LastIndexOf("\\") + 1);
            GameCore.AdjustModelFileName(ref value);
            m_ModelXMLFileName = value;
            // The model is reloaded right away; the server rebuilds an existing body to fit the
            // new bounds.
            MyModel.InitCollisionMesh = false;
            MyModel.Load(m_ModelXMLFileName, false);
            if (MyWorld.IsServer && rigidBody != null)
                ActivatePhysics();
        }
    }
    #endregion

    public NetRigidBodyInstance(MWorld world) : base(world) 
    {
        // The model is created here so the setter and DeserializationComplete can use it before
        // anything loads.
        MyModel = new MModel(); // MyModel must not be null or can be cleaned up from underneath the gc
    }


    public override void Clone(MActor dest)
    {
        // The model is set before the base copies physics properties, so any body rebuilt during
        // them uses the new model's bounds.
        NetRigidBodyInstance netInstance = (NetRigidBodyInstance)dest;
        netInstance.ModelXMLFileName = ModelXMLFileName;
        base.Clone(dest);
    }



    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_NETRIGIDBODYINSTANCE_MODELFILENAME:
                ModelXMLFileName = ReadString(packetBuffer);
                break;
            default:
                base.Client_HandleSpawnMessage(message, packetBuffer);
                break;
        }
    }

    // after a disconnect or on spawn to write all variables that have been modified
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets actorPackets = base.Server_MakeOnJoinSynchMessages(client);

        if (!SpawnByName)
        {
            WriteMessageType(actorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_NETRIGIDBODYINSTANCE_MODELFILENAME);
            WriteString(actorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), ModelXMLFileName);
        }

        return actorPackets;
    }

    public override void DeserializationComplete()
    {
        // A model that failed to load, or was never named, falls back to BBox.xml so the rigid
        // body still has bounds to be sized from.
        if (!MyModel.IsLoaded())
        {
            ModelXMLFileName = "BBox.xml";
        }

        if (MyModel != null)
        {
            LODRatio = MyModel.LODRatio; //Used on client for anim wires
        }

        base.DeserializationComplete();
    }
}
