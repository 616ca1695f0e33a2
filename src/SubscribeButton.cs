/*
 * Fills a subscription offer button from store product data and forwards clicks to the subscribe
 * screen. InitButton takes a product and an optional comparison product, takes their ids and
 * periods when the data carries them, then reads localized prices from the remote manager to set
 * title, price and period text. When the comparison product is found, both prices are scaled to a
 * yearly amount; their ratio drives the shown comparison price and the count of months saved, and
 * placeholders in the details text are filled in. Currency text is formatted with a culture chosen
 * from the comparison product's currency code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class SubscribeButton : MonoBehaviour
{    
    public string ProductId;
    public SubscriptionPeriod Period;
    public Text TitleText;
    public Text PriceText;
    public Text PeriodText;

    public string CompareProductId;
    public SubscriptionPeriod ComparePeriod;
    public Text ComparePriceText;
    public Text ComparePeriodText;
    public Text CompareSavingsText;
    public Text CompareSavingsNumber;
    public Text CompareDetailsText;

    public SubscribeScreen SubscribeScreen;
    
    private void Start()
    {
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// Only the product id is passed on; with no screen assigned the click does nothing.
    /// </summary>
    public void OnButtonClicked()
    {
        if (SubscribeScreen != null)
        {
            SubscribeScreen.DoSubscription(ProductId);
        }
    }

    #region Helpers

    public void InitButton(SubscriptionProductInfo productInfo, SubscriptionProductInfo compareProductInfo)
    {
        // Nothing changes until the store reports ready, so a button set up earlier keeps its
        // inspector values.
        if (!Managers.RemoteManager.IsStoreReady())
            return;

        // try to parse product
        if (productInfo != null && !string.IsNullOrEmpty(productInfo.ProductId))
        {
            ProductId = productInfo.ProductId;

            SubscriptionPeriod p = EnumUtils.ParseEnum<SubscriptionPeriod>(productInfo.Period, true);
            // A period that parses as UNKNOWN, or not at all, keeps the value set in the inspector.
            if (p != SubscriptionPeriod.UNKNOWN)
            {
                Period = p;
            }
        }

        if (compareProductInfo != null && !string.IsNullOrEmpty(compareProductInfo.ProductId))
        {
            CompareProductId = compareProductInfo.ProductId;

            SubscriptionPeriod cp = EnumUtils.ParseEnum<SubscriptionPeriod>(compareProductInfo.Period, true);
            if (cp != SubscriptionPeriod.UNKNOWN)
            {
                ComparePeriod = cp;
            }
        }

        // If the store has no metadata for the id, the ids and periods have already been updated
        // but no text is touched.
        ProductMetadata priceProduct = Managers.RemoteManager.GetProductMetaData(ProductId);
        if (priceProduct == null)
            return;


        // set text elements
        TitleText.text = FormatTitle(Period);
        PriceText.text = priceProduct.localizedPriceString;
        PeriodText.text = FormatPeriod(Period);

        if (!string.IsNullOrEmpty(CompareProductId))
        {
            ProductMetadata compareProduct = Managers.RemoteManager.GetProductMetaData(CompareProductId);
            if (compareProduct != null)
            {
                // first normalize the price to be annual
                decimal priceNormalized = priceProduct.localizedPrice;
                decimal compareNormalized = compareProduct.localizedPrice;

                priceNormalized = PriceToAnnual(priceNormalized, Period);
                compareNormalized = PriceToAnnual(compareNormalized, ComparePeriod);
                
                // Ratio of this product's yearly cost to the comparison's. Example: this product
                // ONE_YEAR at 30 and the comparison ONE_MONTH at 5 give 30 / 60 = 0.5.
                decimal savings = priceNormalized / compareNormalized;

                // Scaling the comparison's own price by the ratio gives this product's cost per
                // comparison period; in the example above, 5 × 0.5 = 2.50 per month, formatted in
                // the comparison's currency.
                string comparePriceText = FormatCurrency(compareProduct.localizedPrice * savings, compareProduct.isoCurrencyCode);
                
                ComparePriceText.text = comparePriceText;
                ComparePeriodText.text = FormatPeriod(ComparePeriod);

                string numberText = null, labelText = null;
                FormatSavings(savings, out numberText, out labelText);

                CompareSavingsText.text = labelText;
                CompareSavingsNumber.text = numberText;

                // The label's current text serves as the template, so its <price> and <period>
                // placeholders are used up on the first successful call and later calls leave it
                // unchanged.
                CompareDetailsText.text = FormatCompareDetails(CompareDetailsText.text, comparePriceText, ComparePeriod);
            }
        }
    }

    /// <summary>
    /// Converts a per-period price to a yearly one by periods per year: weekly × 52, monthly × 12,
    /// three-month × 4, six-month × 2. Yearly and any unlisted period, including UNKNOWN, return
    /// the price unchanged.
    /// </summary>
    private decimal PriceToAnnual(decimal price, SubscriptionPeriod period)
    {
        switch (period)
        {
            case SubscriptionPeriod.ONE_WEEK:
                return price * (decimal)52.0;
            case SubscriptionPeriod.ONE_MONTH:
                return price * (decimal)12.0;
            case SubscriptionPeriod.THREE_MONTH:
                return price * (decimal)4.0;
            case SubscriptionPeriod.SIX_MONTH:
                return price * (decimal)2.0;
            case SubscriptionPeriod.ONE_YEAR:
                return price;
        }

        return price;
    }

    private string FormatTitle(SubscriptionPeriod period)
    {
        switch (period)
        {
            case SubscriptionPeriod.ONE_WEEK:
                return "WEEKLY";
            case SubscriptionPeriod.ONE_MONTH:
                return "MONTHLY";
            case SubscriptionPeriod.THREE_MONTH:
                return "3 MONTH";
            case SubscriptionPeriod.SIX_MONTH:
                return "6 MONTH";
            case SubscriptionPeriod.ONE_YEAR:
                // Uses rich-text color markup, so the title's Text needs rich text enabled or the
                // tags show literally.
                return "<color=#ffe700>SAVE</color> WITH ANNUAL!";
        }

        return string.Empty;
    }

    private string FormatPeriod(SubscriptionPeriod period)
    {
        switch (period)
        {
            case SubscriptionPeriod.ONE_WEEK:
                // The embedded newlines split each label over two lines in the period text.
                return "per\nweek";
            case SubscriptionPeriod.ONE_MONTH:
                return "per\nmonth";
            case SubscriptionPeriod.THREE_MONTH:
                return "per 3\nmonths";
            case SubscriptionPeriod.SIX_MONTH:
                return "per 6\nmonths";
            case SubscriptionPeriod.ONE_YEAR:
                return "billed\nannually";
        }

        return string.Empty;
    }

    private string FormatCurrency(decimal price, string isoCode)
    {
        List<CultureInfo> infos = new List<CultureInfo>();
        CultureInfo info = null;

        // Collects every named, non-neutral culture whose region uses this currency, matched
        // case-insensitively against either the ISO code, such as EUR, or the currency symbol.
        foreach (var cultureInfo in CultureInfo.GetCultures(CultureTypes.AllCultures))
        {
            if (string.IsNullOrEmpty(cultureInfo.Name) || cultureInfo.IsNeutralCulture)
                continue;

            RegionInfo region = new RegionInfo(cultureInfo.LCID);
            if (region.ISOCurrencySymbol.ToUpper() == isoCode.ToUpper())
            {
                infos.Add(cultureInfo);
            }
            else if (region.CurrencySymbol.ToUpper() == isoCode.ToUpper())
            {
                infos.Add(cultureInfo);
            }
        }

        // The first match is the default; the loop stops early at a culture equal to the current
        // culture or one whose two-letter language matches the device language, whichever it meets
        // first in list order.
        foreach (CultureInfo cultureInfo in infos)
        {
            if (info == null)
                info = cultureInfo;
            if (cultureInfo.Equals(CultureInfo.CurrentCulture))
            {
                info = cultureInfo;
                break;
            }
            if (cultureInfo.TwoLetterISOLanguageName == GetSystemLanguageCode())
            {
                info = cultureInfo;
                break;
            }
        }

        // workaround since .Net doesn't contain the correct locale and currency for "en-CA"
        if (isoCode.ToUpper() == "CAD")
        {
            info = CultureInfo.CreateSpecificCulture("en-CA");
        }

        if (info == null)
        {
            // we didn't find something so just format it as text
            CultureInfo culture = CultureInfo.CurrentCulture;
            // With no matching culture the code and amount are written plainly, e.g. "XYZ 12.50",
            // with the current culture's decimal separator.
            return string.Format(culture, "{0} {1:0.00}", isoCode, price);
        }

        // The C format applies the chosen culture's currency symbol, its placement and its decimal
        // digits.
        return string.Format(info, "{0:C}", price);
    }

    private string GetSystemLanguageCode()
    {
        // Maps Unity's system language to a two-letter ISO 639-1 code for comparison with
        // CultureInfo.TwoLetterISOLanguageName; all Chinese variants map to zh, and languages not
        // listed return string.Empty.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Afrikaans: return "af";
            case SystemLanguage.Arabic: return "ar";
            case SystemLanguage.Basque: return "eu";
            case SystemLanguage.Belarusian: return "be";
            case SystemLanguage.Bulgarian: return "bg";
            case SystemLanguage.Catalan: return "ca";
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional: return "zh";
            case SystemLanguage.Czech: return "cs";
            case SystemLanguage.Danish: return "da";
            case SystemLanguage.Dutch: return "nl";
            case SystemLanguage.English: return "en";
            case SystemLanguage.Estonian: return "et";
            case SystemLanguage.Faroese: return "fo";
            case SystemLanguage.Finnish: return "fi";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Greek: return "el";
            case SystemLanguage.Hebrew: return "he";
            case SystemLanguage.Hungarian: return "hu";
            case SystemLanguage.Icelandic: return "is";
            case SystemLanguage.Indonesian: return "id";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Japanese: return "ja";
            case SystemLanguage.Korean: return "ko";
            case SystemLanguage.Latvian: return "lv";
            case SystemLanguage.Lithuanian: return "lt";
            case SystemLanguage.Norwegian: return "no";
            case SystemLanguage.Polish: return "pl";
            case SystemLanguage.Portuguese: return "pt";
            case SystemLanguage.Romanian: return "ro";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.Slovak: return "sk";
            case SystemLanguage.Slovenian: return "sl";
            case SystemLanguage.Spanish: return "es";
            case SystemLanguage.Swedish: return "sv";
            case SystemLanguage.Thai: return "th";
            case SystemLanguage.Turkish: return "tr";
            case SystemLanguage.Ukrainian: return "uk";
            case SystemLanguage.Vietnamese: return "vi";
        }
        return string.Empty;
    }

    private void FormatSavings(decimal savings, out string number, out string label)
    {
        // Months saved out of a year, truncated toward zero: a ratio of 0.5 gives 12 × 0.5 = 6;
        // 0.7 gives 3.6, shown as 3. A ratio above 1 gives zero or a negative count, e.g. 1.2
        // gives -2.
        int months = (int)((decimal)12.0 * ((decimal)1.0 - savings));

        number = string.Format("{0}", months);
        label = "MONTHS";
        // Only exactly one gets the singular label; zero and negative counts use the plural.
        if (months == 1)
            label = "MONTH";
    }

    private string FormatCompareDetails(string baseText, string comparePriceText, SubscriptionPeriod period)
    {
        string periodText = string.Empty;
        // Any period not listed, such as UNKNOWN, fills <period> with an empty string.
        switch (period)
        {
            case SubscriptionPeriod.ONE_WEEK:
                periodText = "per week";
                break;
            case SubscriptionPeriod.ONE_MONTH:
                periodText = "per month";
                break;
            case SubscriptionPeriod.THREE_MONTH:
                periodText = "per 3 months";
                break;
            case SubscriptionPeriod.SIX_MONTH:
                periodText = "per 6 months";
                break;
            case SubscriptionPeriod.ONE_YEAR:
                periodText = "per year";
                break;
        }

        string str = baseText;
        str = str.Replace("<price>", comparePriceText);
        str = str.Replace("<period>", periodText);

        return str;
    }
    #endregion
}
