/// <summary>
/// Static hub of AR surface events: ARSurfaceDetection sends them, the lobby listens.
/// </summary>
public class AREvents
{
    public delegate void AREvent();

    public static event AREvent SurfaceDetected;
    public static void SendSurfaceDetectedEvent()
    {
        if (SurfaceDetected != null)
            SurfaceDetected();
    }

    public static event AREvent SurfaceLost;
    public static void SendSurfaceLostEvent()
    {
        if (SurfaceLost != null)
            SurfaceLost();
    }
}
