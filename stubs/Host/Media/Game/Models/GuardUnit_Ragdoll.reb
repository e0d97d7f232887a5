<World>
  <Actor Class="RigidActorAnimated" ModelFileName="GuardUnit_Ragdoll.xml" />
</World>
