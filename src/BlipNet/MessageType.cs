/*
 * Numbers the message kinds and declares an upload callback reporting length and position.
 */
namespace BlipNet
{
    using Newtonsoft.Json;

    public enum MessageType
    {
        Status = 0,
        DirectedMessage = 1,
        PrivateMessage = 2,
        Notice = 3,
        UpdateTip = 4
    }

    public delegate void UploadProgress(int length, int position);
}
