<!-- Placeholder for missing art: the turret frames CFHelicopter names, under their parents. The body carries the 20 degrees
     its pitch is offset by, the cannon faces back: the gun shoots along the cannon's negated direction. -->
<Model>
  <Frame Name="dh_turret_base">
    <Frame Name="dh_turret_body" Turn="20 0 0">
      <Frame Name="dh_turret_cannon" Turn="0 180 0" />
    </Frame>
  </Frame>
</Model>
