/*
 * Declares three callback signatures: a bare event, a network result with reply, and sender-tagged
 * errors.
 */
namespace App.Net
{
    public delegate void OnEventRecv();

    public delegate void OnNetRecv(string result, string reply, ReqBase reqBase = null);

    public delegate void OnRecv(object sender, string err, string body = null);
}
