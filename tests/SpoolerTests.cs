using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.bratanix;
using Xunit;

/// <summary>
/// Runs the spooler as a user does, through stubs/run, with stand-ins of its own.
/// </summary>
public class SpoolerFixture : IDisposable
{
    public readonly string Data = Path.Combine(Path.GetTempPath(), "spooler-" + Guid.NewGuid().ToString("N"));
    private readonly int sqlPort = StubProcess.FreePort();
    public readonly int MyDataPort = StubProcess.FreePort();
    private int lastAgent = 100;

    public SpoolerFixture() => Run();

    public string Run(string args = "") => Script("run", args);

    private string Script(string name, string args)
    {
        var start = new ProcessStartInfo("bash", $"\"{Path.Combine(StubProcess.Root, "stubs", name)}\" {args}")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
        start.EnvironmentVariables["STUBS_DATA"] = Data;
        start.EnvironmentVariables["SQLSERVER_PORT"] = sqlPort.ToString();
        start.EnvironmentVariables["MYDATA_PORT"] = MyDataPort.ToString();
        using var process = Process.Start(start);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private T Sql<T>(string sql, Func<SqlCommand, T> use, params object[] values)
    {
        using var connection = new SqlConnection($"Server=127.0.0.1,{sqlPort};Database=MyData;User Id=sa;Password=stand-in");
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@v" + i, values[i] ?? DBNull.Value);
        return use(command);
    }

    public int Agent(string proxyUrl = null)
    {
        int agent = ++lastAgent;
        Sql("INSERT INTO MYAGENT (AGENTID, MYUSERID, MYSUBKEY, MYDATADEV, PROXYURL) VALUES (@v0, @v1, 'key', 2, @v2)",
            c => c.ExecuteNonQuery(), agent, "user" + agent, proxyUrl ?? $"http://127.0.0.1:{MyDataPort}/");
        return agent;
    }

    public int Add(int agent, int rectype, string xml, int ready = 1, string month = "2023-11-01", string fhmkey = "K")
    {
        Sql("INSERT INTO MYDATA (AGENTID, RECTYPE, ISREADY, SUBMISSION, XMLTOSEND, FHMKEY) VALUES (@v0, @v1, @v2, @v3, @v4, @v5)",
            c => c.ExecuteNonQuery(), agent, rectype, ready, DateTime.Parse(month), xml, fhmkey);
        return Convert.ToInt32(Sql("SELECT MAX(RID) FROM MYDATA", c => c.ExecuteScalar()));
    }

    public List<Dictionary<string, object>> Records(int agent) =>
        Sql("SELECT * FROM MYDATA WHERE AGENTID = @v0", c =>
        {
            using var reader = c.ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
            return rows;
        }, agent);

    public Dictionary<string, object> Record(int rid) =>
        Records(Sql("SELECT AGENTID FROM MYDATA WHERE RID = @v0", c => (int)c.ExecuteScalar(), rid)).Single(r => (int)r["RID"] == rid);

    public void Dispose()
    {
        Script("stop", "");
        Directory.Delete(Data, true);
    }
}

public class SpoolerTests : IClassFixture<SpoolerFixture>
{
    private const string Mandatory = "Arguments AGENTID and either RID or combination of ISREADY and SUBMISSION are mandatory";
    private static readonly string Invoice = Xml.ObjectToXml(Logic.MakeValidInvoicesDoc());
    private readonly SpoolerFixture spooler;

    public SpoolerTests(SpoolerFixture spooler) => this.spooler = spooler;

    private static void AssertUntouched(Dictionary<string, object> record)
    {
        Assert.Equal(DBNull.Value, record["LASTSENT"]);
        Assert.Equal(1, record["ISREADY"]);
    }

    private static void AssertSent(Dictionary<string, object> record)
    {
        Assert.Equal(DBNull.Value, record["ISREADY"]);
        Assert.IsType<DateTime>(record["FIRSTSENT"]);
        Assert.IsType<DateTime>(record["LASTSENT"]);
        Assert.Equal(0, record["RETVAL"]);
        Assert.Contains("<statusCode>Success</statusCode>", (string)record["RETDATA"]);
        Assert.Contains("<invoiceDetails>", (string)record["XMLSENT"]);
        Assert.Matches("^[0-9]+$", (string)record["MARK"]);
        Assert.Contains((string)record["MARK"], (string)record["QRURL"]);
    }

    [Fact]
    public void NoArgumentsShowUsageAndRefusedRunsTouchNothing()
    {
        string output = spooler.Run();
        Assert.True(output.IndexOf("Usage: MyDataSpooler.exe") < output.IndexOf(Mandatory), output);

        int agent = spooler.Agent();
        int rid = spooler.Add(agent, 1, Invoice, month: "2023-12-01");
        Assert.Contains(Mandatory, spooler.Run($"/RID={rid}"));
        Assert.Contains(Mandatory, spooler.Run($"/AGENTID={agent} /ISREADY=1 /SUBMISSION=202313"));
        AssertUntouched(spooler.Record(rid));
    }

    [Fact]
    public void RidRunProcessesExactlyThoseRecords()
    {
        int agent = spooler.Agent();
        int[] rids = { spooler.Add(agent, 1, Invoice), spooler.Add(agent, 1, Invoice), spooler.Add(agent, 1, Invoice) };
        spooler.Run($"/AGENTID={agent} /RID={rids[0]},{rids[2]}");
        AssertSent(spooler.Record(rids[0]));
        AssertSent(spooler.Record(rids[2]));
        AssertUntouched(spooler.Record(rids[1]));
    }

    [Fact]
    public void ReadyRunTakesOnlyTheReadyRecordsOfThatMonthAndType()
    {
        int agent = spooler.Agent();
        int wanted = spooler.Add(agent, 1, Invoice);
        int otherMonth = spooler.Add(agent, 1, Invoice, month: "2023-12-01");
        int otherType = spooler.Add(agent, 6, "1");
        int notReady = spooler.Add(agent, 1, Invoice, ready: 0);
        spooler.Run($"/AGENTID={agent} /ISREADY=1 /SUBMISSION=202311 /RECTYPE=1");
        AssertSent(spooler.Record(wanted));
        AssertUntouched(spooler.Record(otherMonth));
        AssertUntouched(spooler.Record(otherType));
        Assert.Equal(DBNull.Value, spooler.Record(notReady)["LASTSENT"]);
    }

    [Fact]
    public void DemoAddsAValidAndAnInvalidRecord()
    {
        int agent = spooler.Agent();
        spooler.Run($"/AGENTID={agent} /ISREADY=1 /SUBMISSION=202311 /DEMO");
        var records = spooler.Records(agent);
        Assert.Equal(2, records.Count);
        AssertSent(records[0]);
        Assert.Equal(DBNull.Value, records[1]["MARK"]);
        Assert.Contains("<statusCode>ValidationError</statusCode>", (string)records[1]["RETDATA"]);
    }

    [Fact]
    public void MergeJoinsTheMonthsInvoicesIntoOneRecord()
    {
        int agent = spooler.Agent();
        spooler.Add(agent, 1, Invoice, fhmkey: "K1");
        spooler.Add(agent, 1, Invoice, month: "2023-11-20", fhmkey: "K2");
        spooler.Run($"/AGENTID={agent} /ISREADY=1 /SUBMISSION=202311 /MERGE");
        var record = spooler.Records(agent).Single();
        Assert.Equal("K1 K2", record["FHMKEY"]);
        Assert.Equal(new DateTime(2023, 11, 20), record["SUBMISSION"]);
        Assert.Matches("^[0-9]+;[0-9]+$", (string)record["MARK"]);
    }

    [Fact]
    public void InterruptFileStopsTheRunAndIsRemoved()
    {
        int agent = spooler.Agent();
        int rid = spooler.Add(agent, 1, Invoice);
        string file = Path.Combine(spooler.Data, "stop.it");
        File.WriteAllText(file, "");
        spooler.Run($"/AGENTID={agent} /RID={rid}");
        AssertUntouched(spooler.Record(rid));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void AgentSettingsChooseTheProxy()
    {
        using var other = new MyDataStub();
        int agent = spooler.Agent($"http://127.0.0.1:{other.Port}");
        int rid = spooler.Add(agent, 1, Invoice);
        spooler.Run($"/AGENTID={agent} /RID={rid}");
        var record = spooler.Record(rid);
        AssertSent(record);
        string kept = File.ReadAllText(Path.Combine(other.Data, "mydata.json"));
        Assert.Contains($"\"mark\": \"{record["MARK"]}\"", kept);
        Assert.Contains($"\"user\": \"user{agent}\"", kept);
    }

    [Fact]
    public void EveryRecordTypeGetsItsAnswer()
    {
        int agent = spooler.Agent();
        var invoices = new[] { 1, 1, 1, 7, 13 }.Select(t => spooler.Add(agent, t, Invoice)).ToArray();
        spooler.Run($"/AGENTID={agent} /RID={string.Join(",", invoices)}");
        foreach (int rid in invoices.Skip(3))
            Assert.Contains("<invoiceMark>", (string)spooler.Record(rid)["RETDATA"]);
        var marks = invoices.Take(3).Select(rid => long.Parse((string)spooler.Record(rid)["MARK"])).ToArray();

        var income = new IncomeClassificationsDoc { incomeInvoiceClassification = new[] { new InvoiceIncomeClassificationType {
            invoiceMark = marks[0], invoicesIncomeClassificationDetails = new[] { new InvoicesIncomeClassificationDetailType {
                lineNumber = 1, incomeClassificationDetailData = Logic.MakeValidInvoicesDoc().invoice[0].invoiceSummary.incomeClassification } } } } };
        var expenses = new ExpensesClassificationsDoc { expensesInvoiceClassification = new[] { new InvoiceExpensesClassificationType {
            invoiceMark = marks[0], invoicesExpensesClassificationDetails = new[] { new InvoicesExpensesClassificationDetailType {
                lineNumber = 1, expensesClassificationDetailData = new[] { new ExpensesClassificationType {
                    classificationType = "E3_102_001", classificationCategory = "category2_1", amount = 132 } } } } } } };
        var payments = new PaymentMethodsDoc { paymentMethods = new[] { new PaymentMethodInvoiceType {
            invoiceMark = marks[0], paymentMethodDetails = new[] { new PaymentMethodDetailType { type = 3, amount = 163.68M } } } } };
        var expected = new Dictionary<int, (int Rectype, string Answer)>();
        void Add(int rectype, string xml, string answer) => expected[spooler.Add(agent, rectype, xml)] = (rectype, answer);
        Add(2, Xml.ObjectToXml(income), "<classificationMark>");
        Add(3, Xml.ObjectToXml(expenses), "<classificationMark>");
        Add(14, Xml.ObjectToXml(payments), "<paymentMethodMark>");
        Add(6, $"{marks[1]};123456789", "<cancellationMark>");
        Add(16, $"{marks[2]}", "<cancellationMark>");
        Add(4, "0", "<RequestedDoc");
        Add(5, "0", $"<mark>{marks[0]}</mark>");
        Add(8, "123456789;0", $"<invoiceProviderMark>{marks[0]}</invoiceProviderMark>");
        Add(9, "987654321", $"<invoiceMark>{marks[0]}</invoiceMark>");
        Add(10, "17/08/2020;17/08/2020", $"<mark>{marks[0]}</mark>");
        Add(11, "17/08/2020;17/08/2020", "<RequestedBookInfo");
        Add(12, "17/08/2020;17/08/2020", "<RequestedVatInfo");
        Add(15, "17/08/2020;17/08/2020", "E3_561_003");
        int malformed = spooler.Add(agent, 1, "<InvoicesDoc");

        spooler.Run($"/AGENTID={agent} /RID={string.Join(",", expected.Keys)},{malformed}");
        foreach (var pair in expected)
        {
            var record = spooler.Record(pair.Key);
            Assert.True(0.Equals(record["RETVAL"]), $"{pair.Value.Rectype}: {record["RETDATA"]}");
            Assert.Contains(pair.Value.Answer, (string)record["RETDATA"]);
        }
        Assert.Matches("^[0-9]+$", (string)spooler.Record(expected.Keys.First())["MARK"]);
        Assert.Equal(1, spooler.Record(malformed)["RETVAL"]);
        Assert.StartsWith("Unexpected end of file", (string)spooler.Record(malformed)["RETDATA"]);
    }
}
