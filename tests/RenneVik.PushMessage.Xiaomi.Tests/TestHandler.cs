/*
 * Test double for HTTP calls that records every request with its body text, then either throws the
 * configured exception or answers with the set status code and content. Tests set StatusCode,
 * Answer or Error before sending and inspect Requests afterwards.
 */
using System.Net;

namespace RenneVik.PushMessage.Xiaomi.Tests;

/// <summary>
/// 测试用 HTTP 处理器：记录每个请求，返回测试设定的应答
/// </summary>
public class TestHandler : HttpMessageHandler
{
    /// <summary>
    /// 已收到的请求及其请求体
    /// </summary>
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

    /// <summary>
    /// 应答状态码
    /// </summary>
    public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

    /// <summary>
    /// 应答内容
    /// </summary>
    public string Answer { get; set; } = """{"result":"ok","code":0,"data":{"id":"msg-1"}}""";

    /// <summary>
    /// 设定时抛出的异常
    /// </summary>
    public Exception? Error { get; set; }

    /// <summary>
    /// 记录请求并应答
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read and recorded before Error is checked, so failing calls still appear in
        // Requests; every request must carry content.
        Requests.Add((request, await request.Content!.ReadAsStringAsync(cancellationToken)));
        if (Error != null)
            throw Error;
        // Answer is returned unchanged whatever the status code.
        return new HttpResponseMessage(StatusCode) { Content = new StringContent(Answer) };
    }
}
