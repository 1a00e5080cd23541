// Plain stand-in for the camera wrapper over the Hikvision HCNetSDK (SCADA.NetCamera): the connection settings of
// one network camera, as the camera preview screen passes them to CHCNetCamera.Start.
namespace SCADA.NetCamera
{
    public class NetCameraConfig
    {
        public string IP { get; set; }

        public int Port { get; set; } = 8000;

        /// <summary>
        /// Preview channel (1 = the first camera of a device)
        /// </summary>
        public int Channel { get; set; } = 1;
    }
}
