<World>
  <Actor Class="RigidActorAnimated" ModelFileName="GuardUnit_Ragdoll_T1.xml" />
</World>
