/// <summary>
/// Delegate signature for the ServerRequestFailed event that IServerRequestManager exposes.
/// </summary>
public delegate void ServerRequestFailedHandler(IServerRequestManager aSender, ServerRequest aRequest, RequestResultEventArgs aEventArgs);
