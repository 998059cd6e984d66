/*
 * Reads one agent's pending records from a SQL Server MYDATA table, sends or requests each
 * record's XML through a shared MyDATA client, and writes the outcome back into the same rows.
 * Init loads the connection string and the interrupt-file path from the registry.
 * DbOperationsAsync then opens a cached connection, and InitMyData reads the agent's credentials
 * and rebuilds the client. It fills a DataTable with a filtered query, can insert demo rows or
 * merge invoice rows, and hands each row to ProcessRowAsync. ProcessResponse and
 * GetResponseDocFields turn each reply into marks, QR URLs and return data, and the data adapter
 * saves them; the static fields carry the connection, credentials and client from one step to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

using Microsoft.Win32;

namespace com.bratanix
{
    public static class Logic
    {
        #region members

        /// <summary>
        /// Cached connection shared by the whole run: GetDBConnection returns it while it is set,
        /// and ResetDbConnection closes it and sets it back to null.
        /// </summary>
        private static SqlConnection _connection = null;

        /// <summary>
        /// The static constructor ORs each of these into ServicePointManager.SecurityProtocol one
        /// at a time, so a value the runtime rejects is logged and skipped without losing the
        /// others.
        /// </summary>
        private static readonly SecurityProtocolType[] Protocols =
        {
            SecurityProtocolType.Ssl3,
            SecurityProtocolType.Tls,
            SecurityProtocolType.Tls11,
            SecurityProtocolType.Tls12,
            SecurityProtocolType.Tls13
        };

        // ReSharper disable once InconsistentNaming
        private const string DEF_USERID = "bratanix";

        // ReSharper disable once InconsistentNaming
        private const string DEF_SUBKEY = "YOUR_SUBSCRIPTION_KEY";

        // ReSharper disable once InconsistentNaming
        private const string DEF_INTERRUPTFILE = "stop.it";

        /// <summary>
        /// Dev and ByProxy are derived in InitMyData from the bits of UrlCode, which comes from the
        /// agent's MYDATADEV column.
        /// </summary>
        private static bool Dev = false;
        private static bool ByProxy = false;
        private static int UrlCode = 0;

        /// <summary>
        /// These defaults are overwritten by InitMyData from the MYAGENT row; ProxyUrl is then kept
        /// with a trailing slash.
        /// </summary>
        private static string UserId = DEF_USERID;
        private static string SubKey = DEF_SUBKEY;
        private static string ProxyUrl = "http://localhost:8000/";

        /// <summary>
        /// Set by Init from the registry; GetDBConnection replaces it with a filtered copy that
        /// drops the keywords SqlConnection is not given here.
        /// </summary>
        private static string ConnectionString = null;
        /// <summary>
        /// A relative path, which File.Exists resolves against the process's current directory.
        /// </summary>
        private static string InterruptFile = DEF_INTERRUPTFILE;

        #endregion

        #region private

        /// <summary>
        /// Returns the cached connection if one exists; otherwise it filters the connection string,
        /// opens a new connection and caches it. It returns null when there is no connection string
        /// or opening fails, unless throwOnError makes the open failure propagate.
        /// </summary>
        private static SqlConnection GetDBConnection(bool throwOnError = false)
        {
            if (_connection != null) return _connection;
            if (string.IsNullOrWhiteSpace(ConnectionString))
            {
                Log.WriteEntry("No connection string found!", EventLogEntryType.Error);
                return null;
            }

            // Each ';'-separated item is trimmed and kept unless it starts with a listed keyword;
            // for example "Provider=X; Server=Y; Authentication=Z" becomes "Server=Y".
            string[] items = ConnectionString.Split(new [] {';'});
            StringBuilder sb = new StringBuilder();
            foreach (string item in items)
            {
                string conn = item.Trim();

                string[] unsupported = {"PROVIDER", "SERVER SPN", "ACCESS TOKEN", "AUTHENTICATION"};
                bool skip = false;
                foreach(string key in unsupported)
                {
                    // Matching is on the upper-cased start of the item, so "provider=..." and
                    // "Provider =..." are both dropped.
                    if(!conn.ToUpper().StartsWith(key)) continue;
                    skip = true;
                    break;
                }
                if (skip) continue;
                if (sb.Length > 0) sb.Append(";");
                sb.Append(conn);
            }
            // Storing the filtered string means later calls filter an already-clean string and get
            // the same result.
            ConnectionString = sb.ToString();
            try
            {
                _connection = new SqlConnection(ConnectionString);
                _connection.Open();
            }
            catch (Exception ex)
            {
                // Clearing the field makes the next call try to open a fresh connection instead of
                // returning a broken one.
                _connection = null;
                if (throwOnError) throw;
                Log.WriteEntry("Exception in creating or opening DB connection: " + ex.Message,
                               EventLogEntryType.Error);
            }

            return _connection;
        }

        /// <summary>
        /// Errors from Close or Dispose are swallowed, and the field is cleared in every case so
        /// the next GetDBConnection opens a new connection.
        /// </summary>
        private static void ResetDbConnection()
        {
            if (_connection == null) return;
            try
            {
                _connection.Close();
                _connection.Dispose();
            }
            catch
            {
            }

            _connection = null;
        }

        /// <summary>
        /// Adds two rows, one from MakeValidInvoicesDoc and one from MakeInvalidInvoicesDoc, each
        /// with a new GUID as FHMKEY. It writes them through the adapter and then refills the table
        /// so it matches what the database stored.
        /// </summary>
        private static void InsertDemoRecords(DbDataAdapter da, SqlCommandBuilder cb, DataTable dt, Parameters prm)
        {
            da.InsertCommand = cb.GetInsertCommand();
            for (int i = 0; i < 2; i++)
            {
                string xml = Xml.ObjectToXml(i == 0
                                                 ? MakeValidInvoicesDoc()
                                                 : MakeInvalidInvoicesDoc());
                AddNewRow(dt, prm, xml, Guid.NewGuid().ToString()); 
            }

            // The inserts must be written before Clear, or the new rows would be discarded
            // unsaved.
            da.Update(dt);
            dt.Clear();
            da.Fill(dt);
        }

        /// <summary>
        /// Builds one invoice whose amounts agree with each other: net 132.00 plus VAT 31.68 gives
        /// gross 163.68. The single payment equals the gross total, and the same income
        /// classification array (amount 132.00, equal to the net) is shared by the detail row and
        /// the summary.
        /// </summary>
        public static InvoicesDoc MakeValidInvoicesDoc()
        {
            PartyType issuer = new PartyType
            {
                vatNumber = "123456789",
                country = CountryType.GR,
                branch = 0
            };
            PartyType counterparty = new PartyType
            {
                vatNumber = "987654321",
                country = CountryType.GR,
                branch = 0
            };
            InvoiceHeaderType invoiceHeader = new InvoiceHeaderType
            {
                series = "ΟΠ",
                aa = "624000078",
                issueDate = new DateTime(2020, 08, 17),
                invoiceType = InvoiceType.Item111,
                currencySpecified = true,
                currency = CurrencyType.EUR
            };
            PaymentMethodDetailType[] paymentMethods = {
                new PaymentMethodDetailType
                {
                    type = 3,
                    amount = 163.68M
                }
            };
            IncomeClassificationType[] incomeClassifications = {
                new IncomeClassificationType
                {
                    classificationType = IncomeClassificationValueType.E3_561_003,
                    classificationCategory = IncomeClassificationCategoryType.category1_1,
                    amount = 132.00M
                }
            };
            InvoiceRowType[] invoiceDetails = {
                new InvoiceRowType
                {
                    lineNumber = 1,
                    netValue = 132.00M,
                    vatCategory = 6,
                    vatAmount = 31.68M,
                    incomeClassification = incomeClassifications
                }
            };
            TaxTotalsType[] taxesTotals = {
                new TaxTotalsType
                {
                    taxType = 3,
                    taxAmount = 0
                }
            };
            InvoiceSummaryType invoiceSummary = new InvoiceSummaryType
            {
                totalNetValue = 132,
                totalVatAmount = 31.68M,
                totalGrossValue = 163.68M,
                incomeClassification = incomeClassifications
            };
            AadeBookInvoiceType aadeBookInvoice = new AadeBookInvoiceType
            {
                issuer = issuer,
                counterpart = counterparty,
                invoiceHeader = invoiceHeader,
                paymentMethods = paymentMethods,
                invoiceDetails = invoiceDetails,
                taxesTotals = taxesTotals,
                invoiceSummary = invoiceSummary
            };
            return new InvoicesDoc
                { invoice = new[] { aadeBookInvoice } };
        }

        /// <summary>
        /// Builds one invoice with an empty series, today's date, no currency, no counterpart, an
        /// issuer with only a VAT number, and two rows without income classifications. The summary
        /// still adds up: 99.5 + 20.1 = 119.6 net, 23.88 + 2.61 = 26.49 VAT, 146.09 gross.
        /// </summary>
        public static InvoicesDoc MakeInvalidInvoicesDoc()
        {
            InvoiceHeaderType header = new InvoiceHeaderType
            {
                series = "",
                aa = "1",
                issueDate = DateTime.Now,
                invoiceType = InvoiceType.Item111
            };
            InvoiceRowType[] rows = new[]
            {
                new InvoiceRowType
                {
                    lineNumber = 1,
                    netValue = 99.5M,
                    vatCategory = 1,
                    vatAmount = 23.88M
                },
                new InvoiceRowType
                {
                    lineNumber = 2,
                    netValue = 20.1M,
                    vatCategory = 2,
                    vatAmount = 2.61M
                }
            };
            InvoiceSummaryType summary = new InvoiceSummaryType
            {
                totalNetValue = 119.6M,
                totalVatAmount = 26.49M,
                totalGrossValue = 146.09M
            };
            PartyType partyType = new PartyType
            {
                vatNumber = "123456789"
            };
            AadeBookInvoiceType invoice = new AadeBookInvoiceType
            {
                invoiceHeader = header,
                invoiceDetails = rows,
                invoiceSummary = summary,
                issuer = partyType
            };
            return new InvoicesDoc
                { invoice = new[] { invoice } };
        }

        /// <summary>
        /// Builds the SELECT for the agent. With explicit RIDs it filters on them: [5] adds "RID=5"
        /// and [5,7] adds "RID IN (5,7)". With no RIDs it filters on ISREADY instead. It then loads
        /// the rows, runs the optional demo and merge steps, and processes rows until the interrupt
        /// file appears.
        /// </summary>
        public static async Task DbOperationsAsync(Parameters prm)
        {
            SqlConnection connection = null;
            SqlDataAdapter da = null;
            SqlCommandBuilder cb = null;
            string sql =
                $"SELECT * FROM MYDATA WHERE AGENTID={prm.agentid}";

            if (prm.rids.Count > 0)
            {
                StringBuilder sb = new StringBuilder(sql + " AND ");
                if (prm.rids.Count == 1)
                {
                    sb.Append($"RID={prm.rids[0]}");
                }
                else
                {
                    sb.Append("RID IN (" + string.Join(",", prm.rids) + ")");
                }

                sql = sb.ToString();
            }
            else
            {
                sql = $"{sql} AND ISREADY={prm.isready}";
            }

            DataTable dt = null;
            try
            {
                // GetDBConnection may return null; InitMyData then fails when it runs its command,
                // and the catch below logs it as a general exception.
                connection = GetDBConnection(false);
                InitMyData(connection, prm);

                da = new SqlDataAdapter(sql, connection);
                cb = new SqlCommandBuilder(da);
                dt = new DataTable();
                // The update command is generated from the SELECT so that ProcessRowAsync's
                // da.Update calls can write row changes back.
                da.UpdateCommand = cb.GetUpdateCommand();
                da.Fill(dt);

                // Demo rows are inserted before merging, so demo rows that match the merge
                // criteria are merged too; both steps refill dt before the loop.
                if (prm.demo) InsertDemoRecords(da, cb, dt, prm);
                if (prm.merge) MergeRecords(da, cb, dt, prm);

                foreach (DataRow row in dt.Rows)
                {
                    // Checked before each row, so creating the interrupt file stops the run after
                    // the row in progress; the check deletes the file.
                    if (IsInterruptFileCreated()) break;
                    await ProcessRowAsync(da, dt, row, prm);
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("General exception: " + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                dt?.Dispose();
                cb?.Dispose();
                da?.Dispose();
                // The connection is closed after every run, so the next run opens it again through
                // GetDBConnection.
                if (connection != null) ResetDbConnection();
            }
        }

        /// <summary>
        /// First decides whether the row qualifies, returning without changes if it does not. It
        /// then sends or requests the row's XML according to RECTYPE. For a qualifying row, the
        /// finally block always records the outcome, timestamps, mark and QR URL, and saves the
        /// table.
        /// </summary>
        private static async Task ProcessRowAsync(DbDataAdapter da, DataTable dt, DataRow dataRow, Parameters prm)
        {
            string retdata = string.Empty;
            Reasons? retval = null;
            string mark = null;
            string qrUrl = null;
            int rid;
            try
            {
                rid = (int) dataRow["RID"];
                int rectype = (int) dataRow["RECTYPE"];
                // When RIDs are given, only those rows run, and the RECTYPE and SUBMISSION filters
                // below are skipped.
                if (prm.rids.Count > 0 && !rid.In(prm.rids)) return;
                // RECTYPE outside 1..MyDATA.MAX_METHOD is ignored, so such rows keep their ISREADY
                // value.
                if (rectype < 1 || rectype > MyDATA.MAX_METHOD) return;
                if (prm.rids.Count == 0)
                {
                    if (prm.rectype != 0 && rectype != prm.rectype) return;
                    DateTime submission = (DateTime) dataRow["SUBMISSION"];
                    // SUBMISSION is compared as year*100+month, so a date in year 1234, month 5
                    // matches only prm.submission 123405.
                    if (prm.submission != submission.Year * 100 + submission.Month) return;
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("Could not check record criteria due to exception: " + ex.Message,
                               EventLogEntryType.Error);
                return;
            }

            try
            {
                Log.WriteEntry($"Started processing record ID: {rid}");
                string xml = ((string) dataRow["XMLTOSEND"]).Trim();
                // For the four sending types listed next, the XML first goes through
                // PreprocessXml, which strips empty elements before PrepareCallVariables
                // deserializes it.
                int rectype = (int) dataRow["RECTYPE"];
                // ReSharper disable once MergeConditionalExpression
                xml = rectype == (int) MyDATA.Method.SendInvoices || rectype == (int) MyDATA.Method.SendIncomeClassification ||
                      rectype == (int) MyDATA.Method.SendExpensesClassification || rectype == (int) MyDATA.Method.ProviderSendInvoices
                          ? PreprocessXml(xml)
                          : xml;
                object data = null;
                // For send types, data holds the deserialized document; for request and cancel
                // types it stays null.
                MyDATA.Method method = PrepareCallVariables(rectype, xml, out data);
                // Set before any call, so an exception from this point on changes it to Exception,
                // and it stays ServerResponse if neither branch below matches.
                retval = Reasons.ServerResponse;
                object o = null;
                if (rectype.In(new[]
                {
                    (int) MyDATA.Method.SendInvoices,
                    (int) MyDATA.Method.SendIncomeClassification,
                    (int) MyDATA.Method.SendExpensesClassification,
                    (int) MyDATA.Method.CancelInvoice,
                    (int) MyDATA.Method.ProviderSendInvoices,
                    (int) MyDATA.Method.SendUnsignedInvoices,
                    (int) MyDATA.Method.SendPaymentsMethod,
                    (int) MyDATA.Method.CancelDeliveryNote
                }))
                {
                    // The cancel types get the raw XML string, because PrepareCallVariables leaves
                    // data null for them.
                    MyDATA.Return<ResponseDoc> resp = await MyData.SendAsync(method,
                                                                             rectype == (int) MyDATA
                                                                                 .Method.CancelInvoice ||
                                                                             rectype == (int) MyDATA
                                                                                 .Method.CancelDeliveryNote
                                                                                 ? xml
                                                                                 : data);
                    dataRow["XMLSENT"] = resp.XmlSent;
                    ProcessResponse(resp, ref retval, ref o, ref mark, ref qrUrl, ref retdata, method);
                }
                else if (rectype.In(new[]
                {
                    (int) MyDATA.Method.RequestDocs,
                    (int) MyDATA.Method.RequestTransmittedDocs,
                    (int) MyDATA.Method.ProviderRequestTransmittedDocs,
                    (int) MyDATA.Method.RequestReceiverInfo,
                    (int) MyDATA.Method.RequestMyIncome,
                    (int) MyDATA.Method.RequestMyExpenses,
                    (int) MyDATA.Method.RequestVatInfo,
                    (int) MyDATA.Method.RequestE3Info
                }))

                {
                    // Request types pass the row's XML to ReqParams along with the type, and each
                    // case picks the result type to deserialize.
                    MyDATA.ReqParams reqParams = new MyDATA.ReqParams(rectype, xml);
                    switch (rectype)
                    {
                    case (int) MyDATA.Method.RequestDocs:
                    case (int) MyDATA.Method.RequestTransmittedDocs:
                        ProcessResponse(await MyData.ReqAsync<RequestedDoc>(method, reqParams), ref retval, ref o,
                                        ref mark, ref qrUrl, ref retdata, method);
                        break;
                    case (int) MyDATA.Method.ProviderRequestTransmittedDocs:
                        ProcessResponse(await MyData.ReqAsync<RequestedProviderDoc>(method, reqParams), ref retval,
                                        ref o, ref mark, ref qrUrl, ref retdata, method);
                        break;
                    case (int) MyDATA.Method.RequestReceiverInfo:
                        ProcessResponse(await MyData.ReqAsync<ReceiverInfoDoc>(method, reqParams), ref retval, ref o,
                                        ref mark, ref qrUrl, ref retdata, method);
                        break;
                    case (int) MyDATA.Method.RequestMyIncome:
                    case (int) MyDATA.Method.RequestMyExpenses:
                        // Income and expense requests are read as a plain string, which reaches
                        // RETDATA unchanged through the string check below.
                        ProcessResponse(await MyData.ReqAsync<string>(method, reqParams), ref retval, ref o, ref mark,
                                        ref qrUrl, ref retdata, method);
                        break;
                    case (int) MyDATA.Method.RequestVatInfo:
                        ProcessResponse(await MyData.ReqAsync<RequestedVatInfoType>(method, reqParams), ref retval,
                                        ref o, ref mark, ref qrUrl, ref retdata, method);
                        break;
                    case (int) MyDATA.Method.RequestE3Info:
                        ProcessResponse(await MyData.ReqAsync<RequestedE3InfoType>(method, reqParams), ref retval, ref o,
                                        ref mark, ref qrUrl, ref retdata, method);
                        break;
                    }
                }

                // A string result is stored as is; any other object is serialized to XML before
                // being stored in RETDATA.
                if (o is string s) retdata = s;
                else if (o != null)
                    retdata = Xml.ObjectToXml(o);
            }
            catch (Exception ex)
            {
                // Failures in deserializing, sending or response handling end up here, and their
                // message becomes RETDATA.
                retval = Reasons.Exception;
                retdata = ex.Message;
            }
            finally
            {
                try
                {
                    DateTime now = DateTime.Now;
                    // ISREADY becomes NULL, so the row no longer matches the "ISREADY=" filter
                    // that DbOperationsAsync uses when no RIDs are given.
                    dataRow["ISREADY"] = DBNull.Value;
                    // FIRSTSENT is written only on the first attempt, while LASTSENT changes on
                    // every attempt.
                    if (dataRow["FIRSTSENT"] == DBNull.Value)
                        dataRow["FIRSTSENT"] = now;
                    dataRow["LASTSENT"] = now;
                    dataRow["RETVAL"] = Convert.ToInt32(retval);
                    dataRow["RETDATA"] = retdata;
                    // A blank mark or exactly "0" is stored as NULL; a joined value such as "0;0"
                    // or "12;0" is stored as it is.
                    dataRow["MARK"] = !string.IsNullOrWhiteSpace(mark) && mark.Trim() != "0" ? mark : DBNull.Value;
                    dataRow["QRURL"] = !string.IsNullOrWhiteSpace(qrUrl) ? qrUrl : DBNull.Value;
                    // Update writes every pending change in dt, not just this row, and an error
                    // here is logged without stopping the loop.
                    da.Update(dt);
                }
                catch (Exception ex)
                {
                    Log.WriteEntry($"Record {rid} not updated due to exception: {ex.Message}",
                                   EventLogEntryType.Error);
                }

                Log.WriteEntry($"Finished processing record ID: {rid}");
            }
        }

        #endregion

        #region initialization and callbacks

        /// <summary>
        /// Runs once before Logic is first used, so the protocol settings are in place before any
        /// request is made.
        /// </summary>
        static Logic()
        {
            foreach (var protocol in Protocols)
            {
                try
                {
                    ServicePointManager.SecurityProtocol |= protocol;
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(
                                   $"Error in setting SecurityProtocol {protocol}. Communications may fail: {ex.Message}",
                                   EventLogEntryType.Warning);
                }
            }

            Log.WriteEntry($"Current security protocol values: {ServicePointManager.SecurityProtocol}",
                           EventLogEntryType.Information);
        }

        /// <summary>
        /// Reads HKLM through the 32-bit registry view. Only string values replace the current
        /// settings, and a missing key leaves the defaults.
        /// </summary>
        public static void Init(Parameters prm)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey reg = hklm.OpenSubKey("SOFTWARE\\Obladex\\MyDataSpooler"))
                {
                    if (reg != null)
                    {
                        if (reg.GetValue("MyDataConnectionString") is string conn)
                            ConnectionString = conn;
                        if (reg.GetValue("MyDataInterruptFile") is string file)
                            InterruptFile = file;
                    }
                }
            }

        }

        #endregion

        #region other

        /// <summary>
        /// Parses the XML and removes every descendant whose Value is empty. Because Value joins
        /// all nested text, an element that has only empty children is removed as well. It then
        /// saves the result with a UTF-8 declaration to a temp file and reads it back, letting
        /// File.ReadAllText drop the byte-order mark the writer adds.
        /// </summary>
        private static string PreprocessXml(string xml)
        {
            XElement element = XElement.Parse(xml);

            element.Descendants().Where(e => string.IsNullOrEmpty(e.Value)).Remove();
            XDocument xDoc = new XDocument(new XDeclaration("1.0", "UTF-8", ""), element);

            string path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.xml");
            using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(path, Encoding.UTF8))
            {
                xDoc.Save(writer);
            }

            xml = File.ReadAllText(path);
            try
            {
                // A file that cannot be deleted is left in the temp folder; the XML is already in
                // memory.
                File.Delete(path);
            }
            catch
            {
            }

            return xml;
        }

        /// <summary>
        /// Maps a RECTYPE value to its MyDATA.Method. For the send types it deserializes the XML
        /// into the matching document class; for the others doc is null. An unknown value gives
        /// method 0 and a null doc.
        /// </summary>
        private static MyDATA.Method PrepareCallVariables(int rtype, string xml, out object doc)
        {
            MyDATA.Method method;
            switch (rtype)
            {
            case (int) MyDATA.Method.SendInvoices:
                doc = Xml.XmlToObject<InvoicesDoc>(xml);
                method = MyDATA.Method.SendInvoices;
                break;
            case (int) MyDATA.Method.SendIncomeClassification:
                doc = Xml.XmlToObject<IncomeClassificationsDoc>(xml);
                method = MyDATA.Method.SendIncomeClassification;
                break;
            case (int) MyDATA.Method.SendExpensesClassification:
                doc = Xml.XmlToObject<ExpensesClassificationsDoc>(xml);
                method = MyDATA.Method.SendExpensesClassification;
                break;
            case (int) MyDATA.Method.RequestDocs:
                method = MyDATA.Method.RequestDocs;
                doc = null;
                break;
            case (int) MyDATA.Method.RequestTransmittedDocs:
                method = MyDATA.Method.RequestTransmittedDocs;
                doc = null;
                break;
            case (int) MyDATA.Method.CancelInvoice:
                method = MyDATA.Method.CancelInvoice;
                doc = null;
                break;
            case (int) MyDATA.Method.ProviderSendInvoices:
                doc = Xml.XmlToObject<InvoicesDoc>(xml);
                method = MyDATA.Method.ProviderSendInvoices;
                break;
            case (int) MyDATA.Method.ProviderRequestTransmittedDocs:
                method = MyDATA.Method.ProviderRequestTransmittedDocs;
                doc = null;
                break;
            case (int) MyDATA.Method.RequestReceiverInfo:
                method = MyDATA.Method.RequestReceiverInfo;
                doc = null;
                break;
            case (int) MyDATA.Method.RequestMyIncome:
                method = MyDATA.Method.RequestMyIncome;
                doc = null;
                break;
            case (int) MyDATA.Method.RequestMyExpenses:
                method = MyDATA.Method.RequestMyExpenses;
                doc = null;
                break;
            case (int) MyDATA.Method.SendUnsignedInvoices:
                doc = Xml.XmlToObject<InvoicesDoc>(xml);
                method = MyDATA.Method.SendUnsignedInvoices;
                break;
            case (int) MyDATA.Method.CancelDeliveryNote:
                method = MyDATA.Method.CancelDeliveryNote;
                doc = null;
                break;
            case (int) MyDATA.Method.SendPaymentsMethod:
                doc = Xml.XmlToObject<PaymentMethodsDoc>(xml);
                method = MyDATA.Method.SendPaymentsMethod;
                break;
            case (int) MyDATA.Method.RequestVatInfo:
                method = MyDATA.Method.RequestVatInfo;
                doc = null;
                break;
            case (int) MyDATA.Method.RequestE3Info:
                method = MyDATA.Method.RequestE3Info;
                doc = null;
                break;
            default:
                method = 0;
                doc = null;
                break;
            }

            return method;
        }

        /// <summary>
        /// Combines every SendInvoices row that matches the submission period into one new row
        /// inside a transaction and deletes the originals. Each invoice records its row's FHMKEY,
        /// so rows "A" with one invoice and "B" with two give "A B B". The new row takes the latest
        /// SUBMISSION. Nothing happens with fewer than two rows.
        /// </summary>
        private static void MergeRecords(SqlDataAdapter da, SqlCommandBuilder cb, DataTable dt, Parameters prm)
        {
            if (dt.Rows.Count <= 1) return;

            da.DeleteCommand = cb.GetDeleteCommand();
            da.InsertCommand = cb.GetInsertCommand();
            SqlTransaction transaction = null;
            InvoicesDoc invoicesDoc = new InvoicesDoc();
            List<AadeBookInvoiceType> invoices = new List<AadeBookInvoiceType>();
            List<string> fhms = new List<string>();
            DateTime submission = DateTime.MinValue;
            string xml;
            try
            {
                // All four adapter commands get the transaction, because SqlClient rejects a
                // command on a connection that has a pending local transaction unless it is
                // enlisted in it.
                transaction = da.SelectCommand.Connection.BeginTransaction();
                da.InsertCommand.Transaction =
                    da.UpdateCommand.Transaction = da.DeleteCommand.Transaction =
                        da.SelectCommand.Transaction = transaction;

                foreach (DataRow row in dt.Rows)
                {
                    // Stopping here still merges and commits the rows already collected and
                    // deleted.
                    if (IsInterruptFileCreated()) break;
                    int rectype = (int) row["RECTYPE"];
                    if (rectype != (int) MyDATA.Method.SendInvoices) continue;
                    if (prm.rectype != 0 && rectype != prm.rectype) continue;
                    DateTime rowsubmission = (DateTime) row["SUBMISSION"];
                    if (prm.submission != rowsubmission.Year * 100 + rowsubmission.Month) continue;

                    // Keeps the latest SUBMISSION among the merged rows for the new row.
                    if (rowsubmission > submission)
                        submission = rowsubmission;
                    xml = (string) row["XMLTOSEND"];
                    if (rectype != (int) MyDATA.Method.SendInvoices) continue;
                    foreach (AadeBookInvoiceType aadeBookInvoice in
                        Xml.XmlToObject<InvoicesDoc>(xml).invoice)
                    {
                        string fhmKey = ((string) row["FHMKEY"])?.Trim();

                        fhms.Add(fhmKey);
                        invoices.Add(aadeBookInvoice);
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    row.Delete();
                }

                // With no matching invoices, no row is added, and the commit has nothing to apply.
                if (invoices.Count > 0)
                {
                    invoicesDoc.invoice = invoices.ToArray();
                    xml = Xml.ObjectToXml(invoicesDoc);
                    AddNewRow(dt, prm, xml, string.Join(" ", fhms.ToArray()), submission);
                    da.Update(dt);
                }

                // ReSharper disable once PossibleNullReferenceException
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // The rollback undoes the inserts and deletes, and its own errors are ignored.
                Log.WriteEntry("Records not merged due to exception: " + ex.Message, EventLogEntryType.Error);
                try
                {
                    if (transaction != null) transaction.Rollback();
                }
                catch
                {
                }
            }
            finally
            {
                transaction?.Dispose();
                // The transaction is cleared from the commands so that later updates in
                // ProcessRowAsync run outside it.
                da.SelectCommand.Transaction = da.DeleteCommand.Transaction = da.InsertCommand.Transaction =
                    da.UpdateCommand.Transaction = null;
                // Refilling drops the deleted rows and loads the new row with database-assigned
                // values, or restores the stored state after a rollback.
                dt.Clear();
                da.Fill(dt);
            }
        }

        /// <summary>
        /// Adds a new unsaved row to dt; callers must call da.Update afterwards. RECTYPE falls back
        /// to SendInvoices when prm.rectype is 0. Without a submission date, prm.submission in
        /// year*100+month form is split into a date: 123405 becomes the 1st of month 5 of year
        /// 1234.
        /// </summary>
        private static void AddNewRow(DataTable dt, Parameters prm, string xml, string fhm,
                                      DateTime submission = default)
        {
            DataRow newrow = dt.NewRow();

            newrow["RECTYPE"] = prm.rectype == 0 ? (int) MyDATA.Method.SendInvoices : prm.rectype;
            newrow["XMLTOSEND"] = xml;
            newrow["AGENTID"] = prm.agentid;
            newrow["ISREADY"] = prm.isready;
            if (submission == default)
                newrow["SUBMISSION"] = new DateTime(prm.submission / 100, prm.submission % 100, 1);
            else
                newrow["SUBMISSION"] = submission;
            newrow["FHMKEY"] = fhm ?? string.Empty;
            dt.Rows.Add(newrow);
        }

        /// <summary>
        /// Loads the agent's user ID, subscription key, flags and proxy URL from MYAGENT and builds
        /// a new MyData client from them. If no row is found, the values stay as they were, which
        /// are the defaults or the values from an earlier run.
        /// </summary>
        private static void InitMyData(SqlConnection connection, Parameters prm)
        {
            SqlCommand cmd = new SqlCommand($"SELECT * FROM MYAGENT WHERE AGENTID={prm.agentid}", connection);
            SqlDataReader reader = cmd.ExecuteReader();
            try
            {
                if (reader.Read())
                {
                    UserId = ((string) reader["MYUSERID"]).Trim();
                    SubKey = ((string) reader["MYSUBKEY"]).Trim();
                    // MYDATADEV and PROXYURL are optional, but MYUSERID and MYSUBKEY are cast
                    // directly, so a NULL in either throws and is logged by the catch below.
                    if (!reader.IsDBNull(reader.GetOrdinal("MYDATADEV")))
                        UrlCode = (int) reader["MYDATADEV"];
                    if (!reader.IsDBNull(reader.GetOrdinal("PROXYURL")))
                    {
                        ProxyUrl = ((string) reader["PROXYURL"]).Trim();
                        if (!ProxyUrl.EndsWith("/"))
                            ProxyUrl += "/";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("Could not read the agent's settings due to exception: " + ex.Message,
                               EventLogEntryType.Error);
            }
            finally
            {
                // Bit 1 selects Dev and bit 2 selects ByProxy, so UrlCode 3 sets both; this runs
                // in finally, so it happens even after a read error.
                Dev = (UrlCode & 1) == 1;
                ByProxy = (UrlCode & 2) == 2;
                reader.Close();
            }

            if (UserId == null || SubKey == null)
            {
                UserId = DEF_USERID;
                SubKey = DEF_SUBKEY;
            }

            // The client is replaced on every run, which applies the current agent settings and
            // prm.timeout.
            MyData = new MyDATA(UserId, SubKey, prm.timeout, ByProxy, Dev, ProxyUrl, Log.Instance);
        }

        /// <summary>
        /// Reports whether the interrupt file exists and deletes it when it does, so one file stops
        /// one loop. If the delete fails, the same file also stops the next check.
        /// </summary>
        private static bool IsInterruptFileCreated()
        {
            bool exists = File.Exists(InterruptFile);
            if (exists)
            {
                try
                {
                    File.Delete(InterruptFile);
                }
                catch
                {
                }
            }

            return exists;
        }

        /// <summary>
        /// Builds one mark slot (default 0) and one URL slot (default empty) for each response. For
        /// SendInvoices it reads invoiceMark; for other methods it reads classificationMark. qrUrl
        /// is read for every method. A later item of the same kind overwrites an earlier one.
        /// </summary>
        private static ReturnResponse GetResponseDocFields(MyDATA.Method m, ResponseDoc rdoc)
        {
            ReturnResponse rr = new ReturnResponse();

            int response_idx = -1;
            foreach (var response in rdoc.response)
            {
                rr.Marks.Add(0);
                rr.Urls.Add(string.Empty);
                response_idx++;
                for (int i = 0; i < response.ItemsElementName.Length; ++i)
                {
                    switch (response.ItemsElementName[i])
                    {
                    case ItemsChoiceType.invoiceMark:
                        if (m != MyDATA.Method.SendInvoices) continue;
                        break;
                    case ItemsChoiceType.classificationMark:
                        if (m == MyDATA.Method.SendInvoices) continue;
                        break;
                    case ItemsChoiceType.qrUrl:
                        rr.Urls[response_idx] = response.Items[i].ToString();
                        continue;
                    default:
                        continue;
                    }

                    ParseAndStoreMarks(rr, response_idx, response, i);
                }
            }

            return rr;
        }

        /// <summary>
        /// A mark that does not parse as ulong is stored as 0 by TryParse.
        /// </summary>
        private static void ParseAndStoreMarks(ReturnResponse rr, int response_idx, ResponseType response, int i)
        {
            ulong mark;
            if (i <= response.Items.Length)
                ulong.TryParse(response.Items[i].ToString(), out mark);
            else
                mark = 0;
            rr.Marks[response_idx] = mark;
        }

        /// <summary>
        /// On success, for a ResponseDoc, joins the marks and URLs with ';'; marks [0, 400] give
        /// "0;400". The o result then holds the response message, which ProcessRowAsync stores in
        /// RETDATA. On failure, the message goes straight to retdata, and retval stays as the
        /// caller set it.
        /// </summary>
        private static void ProcessResponse<T>(MyDATA.Return<T> response,
                                               ref Reasons? retval, ref object o, ref string mark, ref string qrUrl,
                                               ref string retdata,
                                               MyDATA.Method method)
        {
            if (response.Success)
            {
                o = response.Doc;
                if (o is ResponseDoc rdoc)
                {
                    ReturnResponse rr = GetResponseDocFields(method, rdoc);
                    mark = rr.Marks != null ? string.Join(";", rr.Marks) : null;
                    qrUrl = rr.Urls != null ? string.Join(";", rr.Urls) : null;
                }

                // Replaces the document with the response message, so RETDATA holds the message
                // and not the serialized document.
                o = response.Message;
            }
            else
            {
                retdata = response.Message;
            }
        }

        #endregion

        #region public

        /// <summary>
        /// Callers should create this with new Parameters() so that rids is a list;
        /// default(Parameters) skips the constructor, and DbOperationsAsync reads rids.Count
        /// without a null check.
        /// </summary>
        public struct Parameters
        {
            public bool merge;
            public bool demo;
            public List<int> rids;
            public int rectype;
            public int agentid;
            /// <summary>
            /// Compared with ISREADY when no RIDs are given, and written to ISREADY on rows created
            /// by AddNewRow.
            /// </summary>
            public int isready;
            /// <summary>
            /// Period in year*100+month form; ProcessRowAsync, MergeRecords and AddNewRow all use
            /// it this way.
            /// </summary>
            public int submission;
            /// <summary>
            /// Passed to the MyDATA constructor in InitMyData; null leaves the timeout to that
            /// class.
            /// </summary>
            public int? timeout;

            public Parameters()
            {
                merge = demo = false;
                rids = new List<int>();
                rectype = agentid = isready = submission = 0;
                timeout = null;
            }
        }

        /// <summary>
        /// Rebuilt by InitMyData on each DbOperationsAsync run and used by ProcessRowAsync for
        /// every call.
        /// </summary>
        public static MyDATA MyData { get; private set; } = null;

        /// <summary>
        /// Stored as an integer in the RETVAL column: 0 when the server answered, and 1 when an
        /// exception occurred.
        /// </summary>
        private enum Reasons
        {
            ServerResponse = 0,
            Exception = 1,
            Other = 2,
        }
        #endregion

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "<pending>")]
        private readonly struct ReturnResponse
        {
            public readonly List<ulong> Marks;
            public readonly List<string> Urls;
            public ReturnResponse()
            {
                Marks = new List<ulong>();
                Urls = new List<string>();
            }
        }
    }
}
