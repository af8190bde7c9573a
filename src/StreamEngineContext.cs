using System;

/// <summary>
/// The handles of one tracker connection: the API context, the device context made from it, and
/// the URL of the tracker.
/// </summary>
public class StreamEngineContext
{
    public IntPtr ApiContext { get; private set; }
    public IntPtr DeviceContext { get; private set; }
    public string Url { get; private set; }

    public StreamEngineContext(IntPtr apiContext, IntPtr deviceContext, string url)
    {
        ApiContext = apiContext;
        DeviceContext = deviceContext;
        Url = url;
    }
}
