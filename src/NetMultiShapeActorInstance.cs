/*
 * An actor whose shapes come from a prefab XML model named by ModelXMLFileName. Setting the name
 * loads the model at once, cloning copies the name, and deserialization falls back to BBox.xml
 * when no model has loaded.
 */
using System.ComponentModel;
using System.Drawing.Design;
using ScriptingSystem;


[Browsable(true),
 Localizable(false)]
public class NetMultiShapeActorInstance : NetMultiShapeActor
{
       private string m_ModelXMLFileName = "";
       [Description("Prefab XML Model file located in the Models subdirectory."),
              Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
       public string ModelXMLFileName
       {
              get { return m_ModelXMLFileName; }
              set
              {
                     //rip off the folder
                     value = (value.Substring(value.LastIndexOf("\\") + 1));
                     m_ModelXMLFileName = value;
                     MyModel.Load(m_ModelXMLFileName, false);
              }
       }

       public NetMultiShapeActorInstance(MWorld world)
              : base(world)
       {
              MyModel = new MModel();

       }
  

       public override void Clone(MActor dest)
	{
		NetMultiShapeActorInstance obj = (NetMultiShapeActorInstance)dest;
		obj.ModelXMLFileName = ModelXMLFileName;

		base.Clone(dest);
	}
	
	public override void DeserializationComplete()
	{
		if(!MyModel.IsLoaded())
			ModelXMLFileName = "BBox.xml";
	
		base.DeserializationComplete();
	}
    
}
