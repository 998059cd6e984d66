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
