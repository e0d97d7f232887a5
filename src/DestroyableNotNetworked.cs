/*
 * A Destroyable built with false as the base constructor's second argument.
 */
using System.Windows.Forms.Design;
using System.Drawing.Design;
using ScriptingSystem;

public class DestroyableNotNetworked : Destroyable
{
       public DestroyableNotNetworked(MWorld world) : base(world, false)
       {
       }
}
