using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using com.bratanix;
using Xunit;

/// <summary>
/// MyDATA's calls, made through the proxy path against the myDATA stand-in.
/// </summary>
public class MyDataTests : IClassFixture<MyDataStub>
{
    private readonly MyDataStub stub;

    public MyDataTests(MyDataStub stub) => this.stub = stub;

    private MyDATA Client(string user = "user1", string key = "key") =>
        new MyDATA(user, key, 30, ByProxy: true, Dev: true, ProxyUrl: $"http://127.0.0.1:{stub.Port}/");

    private static object Item(ResponseType response, ItemsChoiceType name) =>
        response.Items.Where((item, i) => response.ItemsElementName[i] == name).SingleOrDefault();

    private async Task<long> SendValidInvoice(MyDATA client)
    {
        var ret = await client.SendAsync(MyDATA.Method.SendInvoices, Logic.MakeValidInvoicesDoc());
        Assert.True(ret.Success, ret.Message);
        return (long)Item(ret.Doc.response[0], ItemsChoiceType.invoiceMark);
    }

    [Fact]
    public async Task SendInvoicesGivesMarkAndQrUrlThenTransmittedDocsReturnIt()
    {
        var client = Client("sender");
        var ret = await client.SendAsync(MyDATA.Method.SendInvoices, Logic.MakeValidInvoicesDoc());
        Assert.True(ret.Success, ret.Message);
        Assert.Contains("<statusCode>Success</statusCode>", ret.Message);
        long mark = (long)Item(ret.Doc.response[0], ItemsChoiceType.invoiceMark);
        Assert.Contains(mark.ToString(), (string)Item(ret.Doc.response[0], ItemsChoiceType.qrUrl));
        Assert.Contains("<invoiceDetails>", ret.XmlSent);

        var docs = await client.ReqAsync<RequestedDoc>(MyDATA.Method.RequestTransmittedDocs, new MyDATA.ReqParams(5, $"{mark - 1}"));
        Assert.True(docs.Success, docs.Message);
        Assert.Contains($"<mark>{mark}</mark>", docs.Message);
        Assert.Contains("<aa>624000078</aa>", docs.Message);
    }

    [Fact]
    public async Task InvalidInvoiceGetsValidationError()
    {
        var ret = await Client().SendAsync(MyDATA.Method.SendUnsignedInvoices, Logic.MakeInvalidInvoicesDoc());
        Assert.True(ret.Success, ret.Message);
        Assert.Contains("<statusCode>ValidationError</statusCode>", ret.Message);
        Assert.Null(Item(ret.Doc.response[0], ItemsChoiceType.invoiceMark));
    }

    [Fact]
    public async Task ClassificationAndPaymentMethodsForAKeptMark()
    {
        var client = Client();
        long mark = await SendValidInvoice(client);
        var income = new IncomeClassificationsDoc
        {
            incomeInvoiceClassification = new[]
            {
                new InvoiceIncomeClassificationType
                {
                    invoiceMark = mark,
                    invoicesIncomeClassificationDetails = new[]
                    {
                        new InvoicesIncomeClassificationDetailType
                        {
                            lineNumber = 1,
                            incomeClassificationDetailData = Logic.MakeValidInvoicesDoc().invoice[0].invoiceSummary.incomeClassification
                        }
                    }
                }
            }
        };
        var ret = await client.SendAsync(MyDATA.Method.SendIncomeClassification, income);
        Assert.True(ret.Success, ret.Message);
        Assert.NotNull(Item(ret.Doc.response[0], ItemsChoiceType.classificationMark));
        Assert.Contains("<N1:classificationType>E3_561_003</N1:classificationType>", ret.XmlSent);

        var payments = new PaymentMethodsDoc
        {
            paymentMethods = new[]
            {
                new PaymentMethodInvoiceType
                {
                    invoiceMark = mark,
                    paymentMethodDetails = new[] { new PaymentMethodDetailType { type = 3, amount = 163.68M } }
                }
            }
        };
        ret = await client.SendAsync(MyDATA.Method.SendPaymentsMethod, payments);
        Assert.True(ret.Success, ret.Message);
        Assert.Contains("<paymentMethodMark>", ret.Message);
    }

    [Fact]
    public async Task CancelOnceThenRefused()
    {
        var client = Client();
        long mark = await SendValidInvoice(client);
        var ret = await client.SendAsync(MyDATA.Method.CancelInvoice, $"{mark};123456789");
        Assert.Equal(string.Empty, ret.XmlSent);
        Assert.Contains("<cancellationMark>", ret.Message);

        ret = await client.SendAsync(MyDATA.Method.CancelDeliveryNote, $"{mark}");
        Assert.Contains("<statusCode>ValidationError</statusCode>", ret.Message);
        Assert.Contains("cancelled", ret.Message);
    }

    [Fact]
    public async Task RequestDocumentsOfOthersAndOfAnIssuer()
    {
        long mark = await SendValidInvoice(Client("issuer"));
        var other = Client("receiver");

        var docs = await other.ReqAsync<RequestedDoc>(MyDATA.Method.RequestDocs, new MyDATA.ReqParams(4, $"{mark - 1}"));
        Assert.True(docs.Success, docs.Message);
        Assert.Contains($"<mark>{mark}</mark>", docs.Message);

        var provider = await other.ReqAsync<RequestedProviderDoc>(MyDATA.Method.ProviderRequestTransmittedDocs,
            new MyDATA.ReqParams(8, $"123456789;{mark - 1}"));
        Assert.True(provider.Success, provider.Message);
        Assert.Contains($"<invoiceProviderMark>{mark}</invoiceProviderMark>", provider.Message);

        // Straight to the test site, the provider calls go under myDATAProvider. A closed local
        // proxy keeps the call on this machine; the URI is read from the log.
        string folder = Path.Combine(stub.Data, "log");
        string proxy = Environment.GetEnvironmentVariable("https_proxy");
        Environment.SetEnvironmentVariable("https_proxy", $"http://127.0.0.1:{StubProcess.FreePort()}/");
        try
        {
            var direct = new MyDATA("user", "key", 30, Dev: true, Log: new LogInstance(folder, "test", "log", "txt", false));
            Assert.False((await direct.ReqAsync<RequestedProviderDoc>(MyDATA.Method.ProviderRequestTransmittedDocs,
                new MyDATA.ReqParams(8, "123456789"))).Success);
        }
        finally
        {
            Environment.SetEnvironmentVariable("https_proxy", proxy);
        }
        Assert.Contains("URI: https://mydataapidev.aade.gr/myDATAProvider/RequestTransmittedDocs?issuervat=123456789",
            File.ReadAllText(Path.Combine(folder, "log.txt")));
    }

    [Fact]
    public async Task RequestInfo()
    {
        var client = Client("info");
        long mark = await SendValidInvoice(client);

        var e3 = await client.ReqAsync<RequestedE3InfoType>(MyDATA.Method.RequestE3Info, new MyDATA.ReqParams(15, "17/08/2020;17/08/2020"));
        Assert.True(e3.Success, e3.Message);
        Assert.Contains($"<mark>{mark}</mark>", e3.Message);
        Assert.Contains("E3_561_003", e3.Message);

        var vat = await client.ReqAsync<RequestedVatInfoType>(MyDATA.Method.RequestVatInfo, new MyDATA.ReqParams(12, "17/08/2020;17/08/2020;;true"));
        Assert.True(vat.Success, vat.Message);
        Assert.Contains("<issueDate>2020-08-17</issueDate>", vat.Message);
        Assert.DoesNotContain("<mark>", vat.Message);

        var receiver = await client.ReqAsync<ReceiverInfoDoc>(MyDATA.Method.RequestReceiverInfo, new MyDATA.ReqParams(9, "987654321"));
        Assert.True(receiver.Success, receiver.Message);
        Assert.Contains($"<invoiceMark>{mark}</invoiceMark>", receiver.Message);
    }

    [Fact]
    public async Task MissingHeadersAndUnknownMarkAreRefused()
    {
        var ret = await Client(key: "").SendAsync(MyDATA.Method.SendInvoices, Logic.MakeValidInvoicesDoc());
        Assert.False(ret.Success);
        Assert.Equal(401, (int)ret.Response.StatusCode);

        ret = await Client().SendAsync(MyDATA.Method.CancelInvoice, "1");
        Assert.Contains("not found", ret.Message);
    }
}
