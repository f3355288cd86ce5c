/*
 * Builds a signature's text through SignatureRenderer, taking the Signature as the first value
 * and, optionally, its SignatureData as the second. When no usable data is bound, it uses a fixed
 * record held by the converter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using eSign.Core.Signatures;

namespace eSign.Components.Converters
{
    public class SignatureTextConverter : IMultiValueConverter
    {
        private SignatureData _data;

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 0) return string.Empty;
            var sig = values[0] as Signature;
            if (sig == null) return string.Empty;
            // A second value that is missing or is not SignatureData falls back to that record. A
            // missing or non-Signature first value yields an empty string.
            var data = values.Length > 1 ? values[1] as SignatureData ?? GetSignatureData() : GetSignatureData();
            return SignatureRenderer.GetSignatureText(sig, data);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        private SignatureData GetSignatureData()
        {
            // The record is built the first time it is needed and cached per converter instance,
            // so its SignedTime stays at the time of that first call.
            return _data ?? (_data = new SignatureData
            {
                SignedBy = "Nguyễn Văn A",
                Orgnization = "Cơ quan X",
                Email = "email@domain.com",
                Location = "Hà Nội",
                Reason = "Lý do ký ...",
                SignedTime = DateTime.Now
            });
        }
    }
}
