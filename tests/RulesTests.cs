using System;
using System.Threading.Tasks;
using com.bratanix;
using Xunit;

public class RulesTests
{
    [Fact]
    public void DocsRequestFieldsAndPagingKeys()
    {
        var rp = new MyDATA.ReqParams(4, "100;111;01/01/2024;31/01/2024;222;1.1;900;pk;rk");
        Assert.Equal(("100", "111", "01/01/2024", "31/01/2024", "222", "1.1", "900", "pk", "rk"),
            (rp.Mark, rp.EntityVatNumber, rp.DateFrom, rp.DateTo, rp.ReceiverVatNumber, rp.InvType, rp.MaxMark,
             rp.NextPartitionKey, rp.NextRowKey));
    }

    [Fact]
    public void ProviderRequestFieldsAndPagingKeys()
    {
        var rp = new MyDATA.ReqParams(8, "123456789;100;pk;rk");
        Assert.Equal(("123456789", "100", "pk", "rk"), (rp.IssuerVat, rp.Mark, rp.NextPartitionKey, rp.NextRowKey));
    }

    [Fact]
    public void ReceiverInfoFieldsAndPagingKeys()
    {
        var rp = new MyDATA.ReqParams(9, "123;pk;rk");
        Assert.Equal(("123", "pk", "rk"), (rp.VatNumber, rp.NextPartitionKey, rp.NextRowKey));
    }

    [Fact]
    public void IncomeExpensesFieldsAndPagingKeys()
    {
        var rp = new MyDATA.ReqParams(10, "01/01/2024;31/01/2024;333;111;1.1;pk;rk");
        Assert.Equal(("01/01/2024", "31/01/2024", "333", "111", "1.1", "pk", "rk"),
            (rp.DateFrom, rp.DateTo, rp.CounterVatNumber, rp.EntityVatNumber, rp.InvType, rp.NextPartitionKey, rp.NextRowKey));
    }

    [Fact]
    public void VatE3FieldsAndPagingKeys()
    {
        var rp = new MyDATA.ReqParams(15, "01/01/2024;31/01/2024;111;true;pk;rk");
        Assert.Equal(("01/01/2024", "31/01/2024", "111", "true", "pk", "rk"),
            (rp.DateFrom, rp.DateTo, rp.EntityVatNumber, rp.GroupedPerDay, rp.NextPartitionKey, rp.NextRowKey));
    }

    [Fact]
    public void MissingTrailingFieldsStayNull()
    {
        var rp = new MyDATA.ReqParams(4, "100");
        Assert.Equal("100", rp.Mark);
        Assert.Null(rp.EntityVatNumber);
        Assert.Null(rp.NextRowKey);
    }

    [Fact]
    public void SendRectypesAreNotRequests()
    {
        Assert.Throws<ArgumentException>(() => new MyDATA.ReqParams(6, "1"));
    }

    [Fact]
    public async Task SendAsyncRefusesAPairItDoesNotTake()
    {
        var myData = new MyDATA("user", "key", 5, ByProxy: true, ProxyUrl: "http://127.0.0.1:1/");
        await Assert.ThrowsAsync<InvalidOperationException>(() => myData.SendAsync(MyDATA.Method.SendInvoices, "1;2"));
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => myData.SendAsync(MyDATA.Method.CancelInvoice, Logic.MakeValidInvoicesDoc()));
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => myData.SendAsync(MyDATA.Method.SendIncomeClassification, Logic.MakeValidInvoicesDoc()));
    }
}
