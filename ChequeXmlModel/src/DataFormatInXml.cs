namespace ChequeXmlModel
{
    public enum DataFormatInXml
    {
        /// <summary>
        /// The value is converted straight to the property type without scaling.
        /// </summary>
        NoSpecialConvert, //для передавати метод конвертації перетворення просто до типу в моделі
        DecimalMultipliedByHundred,//для decimal
        DecimalMultipliedByThousand,//для decimal
        DecimalAsIs,//як є
        ShortDate, //yyyyMMdd
        LongDateTime, //yyyyMMddHHmmss
    }
}
