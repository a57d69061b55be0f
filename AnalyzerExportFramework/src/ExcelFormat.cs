/*
 * Turns one packed format descriptor into an Excel custom number format and a wrap flag, then
 * applies them to an Aspose.Cells Style together with thin light-gray borders. The constructor
 * splits the descriptor. It either keeps a ready-made format from the descriptor's eleventh field,
 * or builds a digit pattern and wraps it in currency placement templates for the positive and
 * negative sections. The private helpers only serve the constructor, while ApplyStyle reads the
 * stored results and can be called on any number of styles afterwards.
 */
using System;
using Aspose.Cells;
using System.Drawing;

namespace AnalyzerExportFramework {
    public class ExcelFormat {
        public int Index;
        private bool AutoWrap;
        /// <summary>
        /// Excel custom format; after construction it holds either field 10 verbatim or the built
        /// "positive;negative" pair.
        /// </summary>
        private String NumberInfo = String.Empty;

        public ExcelFormat(int index, String text) {
            this.Index = index;
            // Fields are separated by the character U+F076, and at least 11 fields (indexes 0 to
            // 10) must be present, or the indexing below throws IndexOutOfRangeException.
            String[] formatArray = text.Split('\uF076');
            bool percentageStyle = formatArray[0].Equals("1");
            String currencySymbol = formatArray[1];
            bool useCurrency = currencySymbol != null && currencySymbol.Length > 0;

            int decimalPlaces = 3;
            int.TryParse(formatArray[2], out decimalPlaces);
            // Integer-part mask: 0 places gives nothing, 1 gives "#", and n of 2 or more gives n-1
            // '#' followed by '0', so 3 gives "##0".
            String intMask = "#";
            if (decimalPlaces == 0) {
                intMask = "";
            } else if (decimalPlaces >= 2) {
                intMask = new String('#', decimalPlaces - 1) + "0";
            }

            bool decimalSep = formatArray[3] != null;
            String decimalSeparator = formatArray[4];
            int minDecimalPlace = 0;
            int.TryParse(formatArray[5], out minDecimalPlace);

            int negativePattern = 0;
            int.TryParse(formatArray[6], out negativePattern);
            int positivePattern = 0;
            int.TryParse(formatArray[7], out positivePattern);
            String localLabel = formatArray[8];
            AutoWrap = formatArray[9].Equals("1");
            String numberInfo = formatArray[10];

            // A non-empty ready-made format wins and all the building below is skipped; AutoWrap
            // has already been read, so it still applies.
            if (numberInfo.Length > 0) {
                this.NumberInfo = numberInfo;
                return;
            }
            // Only minDecimalPlace decides the separator: the value read from field 4 is replaced,
            // and Excel's '.' is used whenever decimal zeros follow.
            if (minDecimalPlace == 0) {
                decimalSeparator = "";
            } else {
                decimalSeparator = ".";
            }

            // Example: 3 places, 2 minimum decimals, no percent and no label give "#" + "," +
            // "##0" + "." + "00" = "#,##0.00"; a label is appended inside double quotes so Excel
            // shows it as literal text.
            String pattern = String.Format("#{0}{1}{2}{3}{4}{5}",
                new Object[] { ",", intMask, decimalSeparator, new string('0', minDecimalPlace), percentageStyle ? "%" : "",
                    localLabel.Length > 0 ? '"' + localLabel + '"' : "" });

            String positive = buildPositive(positivePattern, currencySymbol, pattern);
            String negative = buildNegative(negativePattern, currencySymbol, pattern);
            // Joined with ';' so Excel uses the first section for positive and zero values and the
            // second for negatives.
            this.NumberInfo = positive + ";" + negative;
        }
        private String buildPositive(int positivePattern, String currencySymbol, String text) {
            String currency = currencySymbol;
            if (!String.IsNullOrEmpty(currency)) {
                // The symbol is quoted so Excel prints it literally instead of reading its
                // characters as format codes.
                currency = '"' + currency + '"';
            } else {
                currency = "";
            }
            // '$' becomes {0} before 'n' becomes {1}, and neither placeholder contains the other's
            // letter; code 2 "$ n" with symbol € and pattern #,##0 yields "€" #,##0.
            return String.Format(getPositiveFormat(positivePattern).Replace("$", "{0}").Replace("n", "{1}"), currency, text);
        }
        private String buildNegative(int negativePattern, String currencySymbol, String text) {
            String currency = currencySymbol;
            if (!String.IsNullOrEmpty(currency)) {
                currency = '"' + currency + '"';
            } else {
                currency = "";
            }

            return String.Format(getNegativeFormat(negativePattern).Replace("$", "{0}").Replace("n", "{1}"), currency, text);
        }
        private String getNegativeFormat(int code) {
            // Codes follow the numbering of .NET's NumberFormatInfo.CurrencyNegativePattern; 0 and
            // any unknown code give the parenthesized form.
            String format = "($n)";
            switch (code) {
                case 1:
                    format = "-$n";
                    break;
                case 2:
                    format = "$-n";
                    break;
                case 3:
                    format = "$n-";
                    break;
                case 4:
                    format = "(n$)";
                    break;
                case 5:
                    format = "-n$";
                    break;
                case 6:
                    format = "n-$";
                    break;
                case 7:
                    format = "n$-";
                    break;
                case 8:
                    format = "-n $";
                    break;
                case 9:
                    format = "-$ n";
                    break;
                case 10:
                    format = "n $-";
                    break;
                case 11:
                    format = "$ n-";
                    break;
                case 12:
                    format = "$ -n";
                    break;
                case 13:
                    format = "n- $";
                    break;
                case 14:
                    format = "($ n)";
                    break;
                case 15:
                    format = "(n $)";
                    break;
            }
            return format;
        }
        //$n
        //n$
        //$ n
        //n $
        private String getPositiveFormat(int code) {
            // Numbered like .NET's CurrencyPositivePattern; 0 and any value outside 1 to 3 give
            // "$n".
            String format = "$n";
            switch (code) {
                case 1:
                    format = "n$";
                    break;
                case 2:
                    format = "$ n";
                    break;
                case 3:
                    format = "n $";
                    break;
            }
            return format;
        }
        /// <summary>
        /// Borders are always set, but the number format and wrapping are only ever added, so a
        /// style that already wraps keeps wrapping when AutoWrap is false.
        /// </summary>
        public void ApplyStyle(Style style) {
            style.Borders[BorderType.RightBorder].Color = Color.LightGray;
            style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.LeftBorder].Color = Color.LightGray;
            style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.TopBorder].Color = Color.LightGray;
            style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.BottomBorder].Color = Color.LightGray;
            style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            if (NumberInfo.Length > 0) {
                style.Custom = NumberInfo;
            }
            if (AutoWrap) {
                style.IsTextWrapped = true;
            }
        }
    }
}
