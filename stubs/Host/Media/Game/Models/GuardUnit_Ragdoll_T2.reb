<World>
  <Actor Class="RigidActorAnimated" ModelFileName="GuardUnit_Ragdoll_T2.xml" />
</World>
