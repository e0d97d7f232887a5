/// <summary>
/// used to set up applications of multiple shapes like MQuadDraping, MFabricDraping, etc
/// </summary>
public interface MultiShapeInterface
{
    void ReCreateActor();
}
