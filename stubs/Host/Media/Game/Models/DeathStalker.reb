<!-- Placeholder for missing art: the frames CFTruck names, under their parents (the gun on the gunner seat). -->
<Model>
  <Frame Name="gunner_seat">
    <Frame Name="machinegun">
      <Frame Name="cannon" />
    </Frame>
    <Frame Name="rocketlauncher" />
  </Frame>
</Model>
