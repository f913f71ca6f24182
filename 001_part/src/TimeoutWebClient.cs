/// <summary>
/// Web client that sets each request it creates to time out after 10000 ms.
/// </summary>
internal sealed class TimeoutWebClient : System.Net.WebClient
{
    protected override System.Net.WebRequest GetWebRequest(System.Uri address)
    {
        System.Net.WebRequest result = base.GetWebRequest(address);
        result.Timeout = 10000;
        return result;
    }
}
