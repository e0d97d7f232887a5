/*
 * Singleton registry of live FXSystem effects, plus a shared cache of effect materials. Each
 * FXSystem adds itself to FXSystems when it is constructed. Tick then ticks the systems of one
 * world, counts their LifeTime down, and destroys and removes the expired ones. The four render
 * methods forward each pass to that world's systems whose LifeTime is not 0. Reset, ShutDown and
 * RemoveAttachedSystems remove systems in bulk.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ScriptingSystem;

namespace CellFactor
{
	public class FXManager
	{
        public List<MTexture> WorldEffectTextures = new List<MTexture>();
        public List<MMaterial> WorldEffectMaterials = new List<MMaterial>();
		
		// HACK, this needs to be attached to the world.
		public ArrayList FXSystems = new ArrayList();

		public static FXManager Instance = new FXManager();

		private FXManager()
		{
		}

		public void Initialize()
		{	
		}
		
		// Call this at the end of rendering.
		public void OnRender( MWorld world, MCamera camera )
		{
			foreach( FXSystem fxSystem in this.FXSystems )
			{
				// A LifeTime of 0 marks a system for removal on the next Tick, so such a system is
				// skipped in this pass and in the other passes.
				if (fxSystem.MyWorld == world && fxSystem.LifeTime != 0 )
				{
					fxSystem.OnRender( camera );
				}
			}
		}
		public void HDRRender( MWorld world, MCamera camera )
		{
			foreach( FXSystem fxSystem in this.FXSystems )
			{
				if (fxSystem.MyWorld == world && fxSystem.LifeTime != 0 )
				{
					fxSystem.HDRRender( camera );
				}
			}
		}
		public void PostRender( MWorld world, MCamera camera )
		{
			foreach( FXSystem fxSystem in this.FXSystems )
			{
				if (fxSystem.MyWorld == world && fxSystem.LifeTime != 0 )
				{
					fxSystem.PostRender( camera );
				}
			}
		}
		public void FinalRender( MWorld world, MCamera camera )
		{
			foreach( FXSystem fxSystem in this.FXSystems )
			{
				if (fxSystem.MyWorld == world && fxSystem.LifeTime != 0 )
				{
					fxSystem.FinalRender( camera );
				}
			}
		}

		/// <summary>
		/// Returns the cached material whose Name equals fileName. On a miss it loads a new
		/// material, names it after the file and caches it, so repeated calls for one file share a
		/// single material.
		/// </summary>
		public MMaterial GetFXMaterial( string fileName )
		{
			foreach( MMaterial material in WorldEffectMaterials )
			{
				if( material.Name == fileName )
				{
					return material;
				}
			}
			
			MMaterial mat = new MMaterial( fileName );
			mat.Load( fileName );
			mat.Name = fileName;

			WorldEffectMaterials.Add( mat );
			return mat;			
		}
		
		public void Tick(MWorld world)
		{
			// On a dedicated server every system, in any world, is destroyed and removed on each
			// tick, so no effect outlives one Tick there.
			if (MHelpers.IsDedicated())
			{
				for (Int32 i = 0; i < FXSystems.Count; ++i)
				{
					FXSystem fxSystem = (FXSystem)FXSystems[i];
					fxSystem.Destroy();
					FXSystems.Remove(fxSystem);
					i--;
				}
				
				return;
			}
			
			for( int i = 0; i < FXSystems.Count; i++ )
			{
				FXSystem fxSystem = (FXSystem) FXSystems[i];
				if (fxSystem.MyWorld == world)
				{
					if( fxSystem.LifeTime == 0 )
					{
						fxSystem.Destroy();
						FXSystems.Remove( fxSystem );
						// Removal shifts later entries down, so the index steps back to revisit
						// the same slot.
						i--;
						continue;
					}
		
					fxSystem.Tick();
		
					// -1 means the system never expires. Any other value counts down after the
					// system's own Tick: 0.05 with a DeltaTime of 0.033 leaves 0.017, and the next
					// tick takes it below 0 and destroys the system.
					if( fxSystem.LifeTime != -1 )
					{
						fxSystem.LifeTime -= MHelpers.DeltaTime;
						if( fxSystem.LifeTime <= 0 )
						{
							fxSystem.Destroy();	
							FXSystems.Remove( fxSystem );
							i--;
						}
					}
				}
			}
		}
		
		public void Reset(MWorld forWorld)
		{
            //We are cleaning up the worldEFFECT AND worldFX lists here, we could be more specific if we needed to.

            foreach (MTexture worldFXTexture in WorldEffectTextures)
            {
                worldFXTexture.Dispose();
            }

            WorldEffectTextures.Clear();

            foreach (MMaterial worldFXMaterial in WorldEffectMaterials)
            {
                worldFXMaterial.Release();
            }

            WorldEffectMaterials.Clear();

            for (int i = 0; i < FXSystems.Count; i++)
            {
                // Unlike the cached textures and materials above, only the systems of forWorld are
                // destroyed here.
                if (((FXSystem)FXSystems[i]).MyWorld == forWorld)
                {
                    ((FXSystem)FXSystems[i]).Destroy();
                    FXSystems.Remove(FXSystems[i]);
                    i--;
                }
            }
		}
		
		public void ShutDown()
		{
            foreach (MTexture worldFXTexture in WorldEffectTextures)
            {
                worldFXTexture.Dispose();
            }

            WorldEffectTextures.Clear();

            foreach (MMaterial worldFXMaterial in WorldEffectMaterials)
            {
                worldFXMaterial.Release();
            }

            WorldEffectMaterials.Clear();

            // Systems are dropped here without Destroy being called on them.
            FXSystems.Clear();
		}

        /// <summary>
        /// Destroys and removes every system whose Parent is the given actor, in any world.
        /// </summary>
        public void RemoveAttachedSystems(MActor actor)
        {
            for( int i = 0; i < FXSystems.Count; i++ )
            {
                if( ((FXSystem) FXSystems[ i ]).Parent == actor )
                {
                    ( (FXSystem) FXSystems[ i ] ).Destroy();
                    FXSystems.Remove( FXSystems[ i ] );
                    i--;
                }
            }
        }
    }

}
