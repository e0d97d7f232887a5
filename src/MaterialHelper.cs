/*
 * Maps each material type to its footstep, landing and impact sounds, and spawns visual effects
 * where shots or explosions hit. Initialize builds one Surface per material type in the material
 * manager's order, so a surface's list index equals its type index. PlayFootsteps, PlayLandSound
 * and DoImpactFX look up a surface by type string and fall back to the surface at index 1 when
 * nothing matches or no sound exists. DoImpactFX also spawns debris, smoke and decals for each
 * impact kind. ShutDown stops and disposes the loaded sounds and empties the list, and the play
 * methods return early on a dedicated server.
 */
using System;
using ScriptingSystem;


	public class MaterialHelper
	{
		/// <summary>
		/// Sounds for one material type, filled by Initialize: up to four walk sounds and up to six
		/// sounds for each impact kind.
		/// </summary>
		public class Surface
		{
			public string					type;
			public System.Collections.ArrayList walkSounds = new System.Collections.ArrayList();
			/// <summary>
			/// One list per ImpactSound value, indexed by the enum's integer; Initialize creates
			/// the lists themselves.
			/// </summary>
			public System.Collections.ArrayList[]				impactSounds = new System.Collections.ArrayList[NUM_IMPACT_SOUNDS];
			public MSound					landSound = new MSound();
		};

		/// <summary>
		/// Selects the visual branch in DoImpactFX. MEDIUMSLUG and PLASMA have no case of their own
		/// and take the default branch.
		/// </summary>
		public enum ImpactFX : int
		{
			MATERIAL_IMPACTFX_NONE = -1,
			MATERIAL_IMPACTFX_TINYSLUG = 0,
			MATERIAL_IMPACTFX_MEDIUMSLUG = 1,
			MATERIAL_IMPACTFX_PLASMA = 2,
			MATERIAL_IMPACTFX_EXPLOSIVE = 3,
			MATERIAL_IMPACTFX_PISTOL_WHIP = 4,
			MATERIAL_IMPACTFX_EXPLOSIVE_REDUCED = 5,
		}

		/// <summary>
		/// The integer values also index impactSounds and the file-name table in Initialize, so
		/// they must stay within 0 to 10 to match NUM_IMPACT_SOUNDS.
		/// </summary>
		public enum ImpactSound : int
		{
			MATERIAL_IMPACTSOUND_NONE = -1,
			MATERIAL_IMPACTSOUND_TINYSLUG = 0,
			MATERIAL_IMPACTSOUND_MEDIUMSLUG = 1,
			MATERIAL_IMPACTSOUND_PLASMA = 2,
			MATERIAL_IMPACTSOUND_METALBOX = 3,
			MATERIAL_IMPACTSOUND_BOUNCYBALL = 4,
			MATERIAL_IMPACTSOUND_LIGHTSOFT = 5,
			MATERIAL_IMPACTSOUND_LIGHTMETAL = 6,
			MATERIAL_IMPACTSOUND_BOWLINGBALL = 7,
			MATERIAL_IMPACTSOUND_BODY = 8,
			MATERIAL_IMPACTSOUND_BULLET = 9,
			MATERIAL_IMPACTSOUND_VEHICLE = 10,
		}
		
		
		/// <summary>
		/// The single shared instance; the constructor is private.
		/// </summary>
		public static MaterialHelper Instance = new MaterialHelper();

		public const int NUM_IMPACT_FX = 5;
		public const int NUM_IMPACT_SOUNDS = 11;

		public const int SOUND_RANGE_PLAYER_WALK = 210;
		public const int SOUND_RANGE_PLAYER_LAND = 325;
		/// <summary>
		/// Impact sound range depends on momentum magnitude: below 10 gives 195, below 22 gives
		/// 290, and anything higher gives 415.
		/// </summary>
		public const int SMALLEST_IMPACT_MOMENTUM_SOUND_RANGE = 195;
		public const int MEDIUM_IMPACT_MOMENTUM = 10;
		public const int MEDIUM_IMPACT_MOMENTUM_SOUND_RANGE = 290;
		public const int LARGE_IMPACT_MOMENTUM = 22;
		public const int LARGE_IMPACT_MOMENTUM_SOUND_RANGE = 415;

		/// <summary>
		/// Surfaces in material manager order; index 1 serves as the fallback for all three play
		/// methods.
		/// </summary>
		System.Collections.ArrayList surfaces = new System.Collections.ArrayList();

		private MaterialHelper()
		{
		}

		/// <summary>
		/// Index of the last footstep played, shared across every surface and the fallback path, so
		/// it may refer to another surface's list.
		/// </summary>
		static int						lastSoundIndex = 0;
		/// <summary>
		/// Basis vectors for the explosion smoke ring, kept statically between calls.
		/// </summary>
		static MVector				right = new MVector();
		static MVector					dir = new MVector();

		
		///<summary>
		/// Plays Footsteps
		///</summary>
		public void PlayFootsteps( MWorld world,
								   MMaterial mat,
								   MVector location )
		{
			if(MHelpers.IsDedicated())
			{
				return;
			}

			if(mat != null)
			{
				foreach(Surface surface in surfaces)
				{
					if(surface.type == mat.type)
					{
						// A matching surface with no walk sounds breaks out to the fallback below
						// instead of staying silent.
						if(surface.walkSounds.Count == 0)
						{
							break;	// default sound
						}

						int soundIndex=0;

						// With several sounds, the loop draws until the index differs from the
						// previous one. For example, with four sounds and a last index of 2,
						// Next(4) repeats until it returns 0, 1 or 3. With one sound, index 0 is
						// used.
						soundIndex = surface.walkSounds.Count > 1 ? lastSoundIndex : 0;
						if( surface.walkSounds.Count > 1 )
						{
							while(soundIndex == lastSoundIndex)
							{
								soundIndex = MHelpers.random.Next(surface.walkSounds.Count);
							}
						}
						lastSoundIndex = soundIndex;

						MSound footstep = (MSound) (surface.walkSounds[soundIndex]);
						footstep.Play( location,
									   MHelpers.NullVector,
									   (float) SOUND_RANGE_PLAYER_WALK,
									   MSoundFlags.LOOP_OFF,
									   0.5f );
						return;
					}
				}
			}

			// Fallback for a null material, an unmatched type or an empty walk list: surface 1
			// plays, at volume 0.65 instead of 0.5.
			if(surfaces.Count>1 && ((Surface)surfaces[1]).walkSounds.Count>0)
			{
				int soundIndex;
				soundIndex = ((Surface)surfaces[1]).walkSounds.Count > 1 ? lastSoundIndex : 0;
				if(((Surface)surfaces[1]).walkSounds.Count>1)
				{
					while(soundIndex == lastSoundIndex)
					{
						soundIndex = MHelpers.random.Next( ((Surface)surfaces[1]).walkSounds.Count );
					}
				}
				lastSoundIndex = soundIndex;

				MSound footstep = ((MSound)(((Surface)surfaces[1]).walkSounds[soundIndex]));
				footstep.Play( location,
							   MHelpers.NullVector,
							   (float) SOUND_RANGE_PLAYER_WALK,
							   MSoundFlags.LOOP_OFF,
							   0.65f );
			}
		}


		///<summary>
		/// Plays Foot Land Sound
		///</summary>
		public void PlayLandSound( MWorld world,
								   MMaterial mat,
								   MVector location )
		{
			if(MHelpers.IsDedicated())
			{
				return;
			}

			if(mat != null)
			{
				foreach(Surface surface in surfaces)
				{
					if(surface.type == mat.type)
					{
						// A matching surface without a loaded land sound does not end the search;
						// the loop moves on, and the fallback follows.
						if(surface.landSound.IsLoaded())
						{
							surface.landSound.Play( location,
													MHelpers.NullVector,
													(float) SOUND_RANGE_PLAYER_LAND,
													MSoundFlags.LOOP_OFF,
													0.75f );
							return;
						}
					}
				}
			}

			// The fallback plays surface 1's land sound without checking IsLoaded.
			if(surfaces.Count > 1)
			{
				((Surface)surfaces[1]).landSound.Play( location,
													   MHelpers.NullVector,
													   (float) SOUND_RANGE_PLAYER_LAND,
													   MSoundFlags.LOOP_OFF,
													   0.75f );
			}
		}


		///<summary>
		/// Does Impact FX
		///</summary>
		public void DoImpactFX( MWorld world,
								ImpactSound ImpactSourceMatType,
								MMaterial DestMaterial,
								MVector impactLocation,
								MVector impactNormal,
								float impactMomentumMagnitude,
								float VolumeFactor,
								ImpactFX ImpactSourceFXType,
								MActor touchedActor)
		{
			if(MHelpers.IsDedicated())
			{
				return;
			}

			// Surface index for the sound lookup; it stays 1 when the material is null or matches
			// no surface type.
			int type = 1; // default impact sound

			if(DestMaterial != null)
			{
				for(int i=0; i<surfaces.Count; i++)
				{
					if(((Surface)surfaces[i]).type == DestMaterial.type)
					{
						type = i;
						break;
					}
				}
			}


			//
			// IMPACTFX DO FX
			if(ImpactSourceFXType != ImpactFX.MATERIAL_IMPACTFX_NONE &&
			   impactNormal != null &&
			   impactNormal.Length() > 0.01f)
			{
				// Effects need a usable normal. A null normal or one of length 0.01 or less skips
				// this whole block, but the sound still plays.
				switch(ImpactSourceFXType)
				{
					case ImpactFX.MATERIAL_IMPACTFX_TINYSLUG:
						// Chunks and a bullet hole appear only for hits on world geometry, meaning
						// no actor, that lie inside the camera frustum.
						if(touchedActor == null )
						{
							MBBox bb=new MBBox();
							bb.Max = impactLocation;
							bb.Min = impactLocation;
							if(MCameraHandler.GetCamera().IsInFrustum(bb))
							{
								MVector cameraPos = MCameraHandler.GetCamera().Location;
								float dist = (cameraPos - impactLocation).Length();

								// Fewer chunks at greater distance: 12 minus one per 4 units,
								// floored at 0, plus 3 to 7 at random. At 20 units this gives 7
								// plus 3 to 7, so 10 to 14; from 48 units on, only 3 to 7.
								int numChunks = 12 - (int)(dist / 4);
								if(numChunks < 0)
								{
									numChunks = 0;
								}

								bool bInside = world.IsIndoors( impactLocation );

								numChunks += 3 + MHelpers.random.Next(5);

								// Speed scales with i/numChunks, so chunk 0 starts at rest and
								// later chunks approach 7 times the jittered normal, spreading out
								// the burst.
								for(int i=0; i<numChunks; ++i)
								{
									new TinyMetalPhysicsChunk( world,
															   bInside,
															   impactLocation + MHelpers.GetRandomVector(0.02f, 0.07f, 0.02f),
															   ((float) i/(float)numChunks)*7 * (impactNormal + MHelpers.GetRandomVector(0.1f, 0.1f, 0.1f))
															 );
								}

								new BulletHoleMetal(world, impactLocation, impactNormal);
							}
						}

						// No smoke for pawns or vehicle seat hit boxes. Sparks also need an actor,
						// so a world hit gets smoke only.
						if(!( touchedActor is Pawn || touchedActor is Vehicle.SeatHitBox ))
						{
							new TinySmoke(world, impactLocation + 0.1f*impactNormal);

							if(touchedActor != null)
							{
								new BouncySparks(world, impactLocation, impactNormal);
							}
						}
						break;

					// Full explosion: a decal on world hits, two sets of bouncy chunks, 100 large
					// physics chunks and a ring of smoke.
					case ImpactFX.MATERIAL_IMPACTFX_EXPLOSIVE:
						if(touchedActor == null )
						{
							new DecalExplosionMetal(world, impactLocation, impactNormal);
						}

						new BouncyMetalChunks(world, impactLocation, impactNormal);
						new BouncyMetalChunks(world, impactLocation + 1.3f * impactNormal, impactNormal);

						{
							bool bInside = world.IsIndoors( impactLocation );

							MVector vToCamera = 0.7f * impactNormal;

							for(int i=0; i<100; ++i)
							{
								// A speed factor from 2.5 to 5.9 is applied to a random direction
								// pushed 0.7 along the normal, so chunks lean away from the
								// surface.
								float size = 2.5f + 3.4f*(float)(MHelpers.random.NextDouble());
								new LargeMetalPhysicsChunk( world,
															bInside,
															impactLocation + MHelpers.GetRandomVector(0.45f, 0.55f, 0.45f),
															size * (MHelpers.RandomVector + vToCamera)
														  );
							}
						}

						// Chooses two axes for the smoke ring. When the normal is nearly straight
						// up or down, fixed world axes are used instead of LookTowards.
						if((MHelpers.VectorUp - impactNormal).IsNearlyZero())
						{
							MHelpers.VectorRight.Copy(right);
							MHelpers.VectorForward.Copy(dir);
						}
						else if((MHelpers.VectorDown - impactNormal).IsNearlyZero())
						{
							MHelpers.VectorLeft.Copy(right);
							MHelpers.VectorForward.Copy(dir);
						}
						else
						{
							MMatrix look = MMatrix.LookTowards(impactNormal);
							right = look.GetRight();
							dir   = look.GetUp();
						}



						// Angles run from -200 to 200 in steps of 20, giving 21 puffs. Each
						// velocity, (right times a plus dir times the square root of 40000 minus a
						// squared) divided by 33, lies on a circle of radius 200, so every puff
						// moves at about 6.06 in the right/dir plane. This loop covers the half
						// with positive dir.
						for(float angle=-200.0f;angle<220;angle+=20.0f)
						{
							new BigSmoke(world, impactLocation + 0.34f * impactNormal, 0.75f).Velocity = ((right * angle) + (dir * (float)(Math.Sqrt(-angle*angle + 40000.0f))))/33.0f;
						}

						// Mirrored half with negative dir; at the end angles ±200 the square root
						// is 0, so those two puffs repeat the first loop's velocities.
						for(float angle=-200.0f;angle<220;angle+=20.0f)
						{
							new BigSmoke(world, impactLocation + 0.34f * impactNormal, 0.75f).Velocity = ((right * angle) + (dir * -(float)(Math.Sqrt(-angle*angle + 40000.0f))))/33.0f;
						}

						break;


					// Reduced explosion: a decal on world hits and 15 large chunks, with no bouncy
					// chunks and no smoke.
					case ImpactFX.MATERIAL_IMPACTFX_EXPLOSIVE_REDUCED:
						if(touchedActor == null )
						{
							new DecalExplosionMetal(world, impactLocation, impactNormal);
						}

						{
							bool bInside = world.IsIndoors( impactLocation );

							MVector vToCamera = 0.7f * impactNormal;

							for(int i=0; i<15; ++i)
							{
								float size = 2.5f + 3.4f*(float)(MHelpers.random.NextDouble());
								new LargeMetalPhysicsChunk( world,
															bInside,
															impactLocation + MHelpers.GetRandomVector(0.45f, 0.55f, 0.45f),
															size * (MHelpers.RandomVector + vToCamera)
														  );
							}
						}
						break;


					case ImpactFX.MATERIAL_IMPACTFX_PISTOL_WHIP:
					default:
						// Pistol whips and every value not handled above, including MEDIUMSLUG and
						// PLASMA, only add a puff of smoke, and none when a pawn was hit.
						if(!(touchedActor is Pawn))
						{
							new TinySmoke(world, impactLocation + 0.1f*impactNormal);
						}
						break;
				}

			}


			//
			// IMPACT SOUNDS
			if(ImpactSourceMatType != ImpactSound.MATERIAL_IMPACTSOUND_NONE)
			{
				int soundType = (int)ImpactSourceMatType;
				
				// Switches to surface 1 when the target surface has no sounds for this impact
				// kind.
				if(((Surface)surfaces[type]).impactSounds[soundType].Count == 0)
				{
					type = 1;	// default impact sound
				}

				if(soundType >= NUM_IMPACT_SOUNDS || soundType < 0)
				{
					soundType = (int)ImpactSound.MATERIAL_IMPACTSOUND_METALBOX;
				}

				float impactSoundRange;

				// For example, a momentum of 15 is at least 10 but below 22, so the medium range
				// of 290 applies.
				if(impactMomentumMagnitude < MEDIUM_IMPACT_MOMENTUM)
				{
					impactSoundRange = SMALLEST_IMPACT_MOMENTUM_SOUND_RANGE;
				}
				else if(impactMomentumMagnitude < LARGE_IMPACT_MOMENTUM)
				{
					impactSoundRange = MEDIUM_IMPACT_MOMENTUM_SOUND_RANGE;
				}
				else
				{
					impactSoundRange = LARGE_IMPACT_MOMENTUM_SOUND_RANGE;
				}

				// Plays one random sound from the list at VolumeFactor; if the fallback list is
				// empty too, nothing plays.
				if(((Surface)surfaces[type]).impactSounds[soundType].Count > 0)
				{
					((MSound)(((Surface)surfaces[type]).impactSounds[soundType][MHelpers.random.Next(((Surface)surfaces[type]).impactSounds[soundType].Count)])).Play(
																impactLocation,
																MHelpers.NullVector,
																impactSoundRange,
																MSoundFlags.LOOP_OFF,
																VolumeFactor);
				}
			}

		}


		///<summary>
		/// Initializes material system
		///</summary>
		public void Initialize()
		{
			// File-name fragments, indexed by ImpactSound value.
			string[] impacts = new string[NUM_IMPACT_SOUNDS];
		
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_TINYSLUG]		= "tinyslug";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_MEDIUMSLUG]	= "mediumslug";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_PLASMA]		= "plasma";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_METALBOX]		= "metalbox";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL]	= "bouncyball";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_LIGHTSOFT]	= "lightsoft";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_LIGHTMETAL]	= "lightmetal";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_BOWLINGBALL]	= "bowlingball";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_BODY]			= "body";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_BULLET]		= "bullet";
			impacts[(int)ImpactSound.MATERIAL_IMPACTSOUND_VEHICLE]		= "vehicle";

			// Surfaces are appended in type-index order, which lets DoImpactFX use a surface's
			// position as its index and treat index 1 as the default.
			for(int i=0; i<MMaterialManager.NumMaterialTypes; i++)
			{
				Surface surface = new Surface();
				surfaces.Add(surface);

				string type = MMaterialManager.GetMaterialType(i);

				surface.type = type;

				// The land sound name is the bare type plus .wav and is loaded without a findMedia
				// check; PlayLandSound tests IsLoaded before using a matched surface's land sound.
				surface.landSound.Load(type+".wav");

				// Tries footstep files numbered 0 to 3 and keeps only those findMedia reports. The
				// name is passed by ref and loaded as it stands after the call.
				for(int j=0; j<4; j++)
				{
					string footstep = type + j + ".wav";

					if(MHelpers.findMedia(ref footstep, "Sounds"))
					{
						MSound Sound = new MSound();
						Sound.Load(footstep);
						surface.walkSounds.Add(Sound);
					}
				}

				for(int impactType=0; impactType<NUM_IMPACT_SOUNDS; impactType++)
				{
					surface.impactSounds[impactType] = new System.Collections.ArrayList();

					// Up to six variants per impact kind. A type T yields T_bullet0.wav through
					// T_bullet5.wav; missing files are skipped, so a list may end up short or
					// empty.
					for(int soundNum=0; soundNum<6; soundNum++)
					{
						string filename = type + "_" + impacts[impactType] + soundNum.ToString() + ".wav";

						if(MHelpers.findMedia(ref filename, "Sounds"))
						{
							MSound Sound = new MSound();
							Sound.Load(filename);
							surface.impactSounds[impactType].Add(Sound);
						}
					}
				}
			}
		}


		///<summary>
		/// release the sounds
		///</summary>
		public void ShutDown()
		{
			// Stops and disposes every impact and walk sound and disposes each land sound, then
			// empties the surface list; Initialize fills it again in the same order.
			foreach(Surface surface in surfaces)
			{
				for(int i=0; i<NUM_IMPACT_SOUNDS; i++)
				{
					foreach(MSound sound in surface.impactSounds[i])
					{
						sound.Stop();
						sound.Dispose();
					}

					surface.impactSounds[i].Clear();
				}

				foreach(MSound sound in surface.walkSounds)
				{
					sound.Stop();
					sound.Dispose();
				}

				surface.landSound.Dispose();
			}

			surfaces.Clear();
		}
	}
