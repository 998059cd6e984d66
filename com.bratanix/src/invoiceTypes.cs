using System;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public enum InvoiceType {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.1")]
    Item11 = 0,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.2")]
    Item12 = 1,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.3")]
    Item13 = 2,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.4")]
    Item14 = 3,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.5")]
    Item15 = 4,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.6")]
    Item16 = 5,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2.1")]
    Item21 = 6,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2.2")]
    Item22 = 7,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2.3")]
    Item23 = 8,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2.4")]
    Item24 = 9,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("3.1")]
    Item31 = 10,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("3.2")]
    Item32 = 11,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("4")]
    Item4 = 12,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("5.1")]
    Item51 = 13,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("5.2")]
    Item52 = 14,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("6.1")]
    Item61 = 15,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("6.2")]
    Item62 = 16,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("7.1")]
    Item71 = 17,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8.1")]
    Item81 = 18,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8.2")]
    Item82 = 19,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8.4")]
    Item84 = 20,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8.5")]
    Item85 = 21,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8.6")]
    Item86 = 22,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("9.3")]
    Item93 = 23,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("11.1")]
    Item111 = 24,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("11.2")]
    Item112 = 25,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("11.3")]
    Item113 = 26,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("11.4")]
    Item114 = 27,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("11.5")]
    Item115 = 28,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("12")]
    Item121 = 29,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13.1")]
    Item131 = 30,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13.2")]
    Item132 = 31,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13.3")]
    Item133 = 32,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13.4")]
    Item134 = 33,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13.30")]
    Item1330 = 34,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13.31")]
    Item1331 = 35,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14.1")]
    Item141 = 36,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14.2")]
    Item142 = 37,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14.3")]
    Item143 = 38,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14.4")]
    Item144 = 39,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14.5")]
    Item145 = 40,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14.30")]
    Item1430 = 41,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14.31")]
    Item1431 = 42,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("15.1")]
    Item151 = 43,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("16.1")]
    Item161 = 44,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("17.1")]
    Item171 = 45,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("17.2")]
    Item172 = 46,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("17.3")]
    Item173 = 47,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("17.4")]
    Item174 = 48,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("17.5")]
    Item175 = 49,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("17.6")]
    Item176 = 50,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
public enum ItemsChoiceType {
    
    /// <remarks/>
    authenticationCode,
    
    /// <remarks/>
    cancellationMark,
    
    /// <remarks/>
    classificationMark,
    
    /// <remarks/>
    errors,
    
    /// <remarks/>
    invoiceMark,
    
    /// <remarks/>
    invoiceUid,
    
    /// <remarks/>
    paymentMethodMark,
    
    /// <remarks/>
    qrUrl,
    
    /// <remarks/>
    receptionEmails,
    
    /// <remarks/>
    receptionProviders,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0", IsNullable=false)]
public partial class InvoicesDoc {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("invoice")]
    public AadeBookInvoiceType[] invoice { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public partial class AadeBookInvoiceType {
    
    /// <remarks/>
    public PartyType issuer { get; set; }
    
    /// <remarks/>
    public PartyType counterpart { get; set; }
    
    /// <remarks/>
    public InvoiceHeaderType invoiceHeader { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("paymentMethodDetails", IsNullable=false)]
    public PaymentMethodDetailType[] paymentMethods { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("invoiceDetails")]
    public InvoiceRowType[] invoiceDetails { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("taxes", IsNullable=false)]
    public TaxTotalsType[] taxesTotals { get; set; }
    
    /// <remarks/>
    public InvoiceSummaryType invoiceSummary { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public partial class PartyType {
    
    /// <remarks/>
    public string vatNumber { get; set; }
    
    /// <remarks/>
    public CountryType country { get; set; }
    
    /// <remarks/>
    public int branch { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public enum CountryType {
    
    /// <remarks/>
    GR,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public partial class InvoiceHeaderType {
    
    /// <remarks/>
    public string series { get; set; }
    
    /// <remarks/>
    public string aa { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
    public System.DateTime issueDate { get; set; }
    
    /// <remarks/>
    public InvoiceType invoiceType { get; set; }
    
    /// <remarks/>
    public CurrencyType currency { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool currencySpecified { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public enum CurrencyType {
    
    /// <remarks/>
    EUR,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public partial class PaymentMethodDetailType {
    
    /// <remarks/>
    public int type { get; set; }
    
    /// <remarks/>
    public decimal amount { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public partial class InvoiceRowType {
    
    /// <remarks/>
    public int lineNumber { get; set; }
    
    /// <remarks/>
    public decimal netValue { get; set; }
    
    /// <remarks/>
    public int vatCategory { get; set; }
    
    /// <remarks/>
    public decimal vatAmount { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("incomeClassification")]
    public IncomeClassificationType[] incomeClassification { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public partial class TaxTotalsType {
    
    /// <remarks/>
    public int taxType { get; set; }
    
    /// <remarks/>
    public decimal taxAmount { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
public partial class InvoiceSummaryType {
    
    /// <remarks/>
    public decimal totalNetValue { get; set; }
    
    /// <remarks/>
    public decimal totalVatAmount { get; set; }
    
    /// <remarks/>
    public decimal totalGrossValue { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("incomeClassification")]
    public IncomeClassificationType[] incomeClassification { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/incomeClassificaton/v1.0")]
public partial class IncomeClassificationType {
    
    /// <remarks/>
    public IncomeClassificationValueType classificationType { get; set; }
    
    /// <remarks/>
    public IncomeClassificationCategoryType classificationCategory { get; set; }
    
    /// <remarks/>
    public decimal amount { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/incomeClassificaton/v1.0")]
public enum IncomeClassificationValueType {
    
    /// <remarks/>
    E3_561_003,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/incomeClassificaton/v1.0")]
public enum IncomeClassificationCategoryType {
    
    /// <remarks/>
    category1_1,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.aade.gr/myDATA/incomeClassificaton/v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.aade.gr/myDATA/incomeClassificaton/v1.0", IsNullable=false)]
public partial class IncomeClassificationsDoc {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("incomeInvoiceClassification")]
    public InvoiceIncomeClassificationType[] incomeInvoiceClassification { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/incomeClassificaton/v1.0")]
public partial class InvoiceIncomeClassificationType {
    
    /// <remarks/>
    public long invoiceMark { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("invoicesIncomeClassificationDetails")]
    public InvoicesIncomeClassificationDetailType[] invoicesIncomeClassificationDetails { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/incomeClassificaton/v1.0")]
public partial class InvoicesIncomeClassificationDetailType {
    
    /// <remarks/>
    public int lineNumber { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("incomeClassificationDetailData")]
    public IncomeClassificationType[] incomeClassificationDetailData { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.aade.gr/myDATA/expensesClassificaton/v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.aade.gr/myDATA/expensesClassificaton/v1.0", IsNullable=false)]
public partial class ExpensesClassificationsDoc {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("expensesInvoiceClassification")]
    public InvoiceExpensesClassificationType[] expensesInvoiceClassification { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/expensesClassificaton/v1.0")]
public partial class InvoiceExpensesClassificationType {
    
    /// <remarks/>
    public long invoiceMark { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("invoicesExpensesClassificationDetails")]
    public InvoicesExpensesClassificationDetailType[] invoicesExpensesClassificationDetails { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/expensesClassificaton/v1.0")]
public partial class InvoicesExpensesClassificationDetailType {
    
    /// <remarks/>
    public int lineNumber { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("expensesClassificationDetailData")]
    public ExpensesClassificationType[] expensesClassificationDetailData { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/expensesClassificaton/v1.0")]
public partial class ExpensesClassificationType {
    
    /// <remarks/>
    public string classificationType { get; set; }
    
    /// <remarks/>
    public string classificationCategory { get; set; }
    
    /// <remarks/>
    public decimal amount { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.aade.gr/myDATA/paymentMethod/v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.aade.gr/myDATA/paymentMethod/v1.0", IsNullable=false)]
public partial class PaymentMethodsDoc {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("paymentMethods")]
    public PaymentMethodInvoiceType[] paymentMethods { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.aade.gr/myDATA/paymentMethod/v1.0")]
public partial class PaymentMethodInvoiceType {
    
    /// <remarks/>
    public long invoiceMark { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("paymentMethodDetails")]
    public PaymentMethodDetailType[] paymentMethodDetails { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="")]
[System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
public partial class ResponseDoc {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("response")]
    public ResponseType[] response { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public partial class ResponseType {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("cancellationMark", typeof(long))]
    [System.Xml.Serialization.XmlElementAttribute("classificationMark", typeof(long))]
    [System.Xml.Serialization.XmlElementAttribute("errors", typeof(ResponseTypeErrors))]
    [System.Xml.Serialization.XmlElementAttribute("invoiceMark", typeof(long))]
    [System.Xml.Serialization.XmlElementAttribute("invoiceUid", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("paymentMethodMark", typeof(long))]
    [System.Xml.Serialization.XmlElementAttribute("qrUrl", typeof(string))]
    [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
    public object[] Items { get; set; }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public ItemsChoiceType[] ItemsElementName { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class ResponseTypeErrors {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("error")]
    public ErrorType[] error { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
public partial class ErrorType {
    
    /// <remarks/>
    public string message { get; set; }
    
    /// <remarks/>
    public int code { get; set; }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0", IsNullable=false)]
public partial class RequestedDoc {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0", IsNullable=false)]
public partial class RequestedProviderDoc {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0", IsNullable=false)]
public partial class ReceiverInfoDoc {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
[System.Xml.Serialization.XmlRootAttribute("RequestedVatInfo", Namespace="http://www.aade.gr/myDATA/invoice/v1.0", IsNullable=false)]
public partial class RequestedVatInfoType {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aade.gr/myDATA/invoice/v1.0")]
[System.Xml.Serialization.XmlRootAttribute("RequestedE3Info", Namespace="http://www.aade.gr/myDATA/invoice/v1.0", IsNullable=false)]
public partial class RequestedE3InfoType {
}
