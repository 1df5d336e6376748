namespace BlipNet
{
    public enum MessageType
    {
        Status,
        DirectedMessage,
        PrivateMessage,
        Notice,
        UpdateTip,
    }

    /// <summary>
    /// Reports bytes sent so far against the total length.
    /// </summary>
    public delegate void UploadProgress(int length, int position);
}
