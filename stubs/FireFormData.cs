// Stand-in for the host program: the form records that the host hands to the printers.
using System;
using System.Collections.Generic;
using System.Linq;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;

namespace FireFormData
{
    /// <summary>A form record: the values it is given, by field name (PayerName, Box1, ...).</summary>
    public abstract class FormRecord
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        protected FormRecord(int boxes)
        {
            Fields = new[] { "PayerName", "PayerTIN", "RecipientName", "RecipientTIN" }
                .Concat(Enumerable.Range(1, boxes).Select(i => $"Box{i}")).ToList();
        }

        /// <summary>The fields of this form type: PayerName, PayerTIN, RecipientName, RecipientTIN, Box1 to BoxN.</summary>
        public IReadOnlyList<string> Fields { get; }

        public string this[string field]
        {
            get => values.TryGetValue(field, out var value) ? value : null;
            set => values[Fields.Contains(field) ? field : throw new ArgumentException($"{GetType().Name} has no field {field}")] = value;
        }

        /// <summary>Each value as a field named "field#", for the printers to append the slot number.</summary>
        public List<FieldData> ToFieldData() =>
            values.Select(v => new FieldData { Name = v.Key + "#", Value = v.Value }).ToList();
    }
}

namespace FireFormInterfaces.Forms2020
{
    public interface I_1099_SA { }
    public interface I_1099_A { }
    public interface IW_2G { }
    public interface I_1099_LTC { }
    public interface I_3921 { }
    public interface I_1099_PATR { }
    public interface I_3922 { }
    public interface I_1099_CAP { }
    public interface I_5498_ESA { }
    public interface I_5498_SA { }
    public interface I_5498 { }
    public interface I_1098_E { }
    public interface IW_2C { }
    public interface I_1099_G { }
}

namespace FireFormData.Forms2020
{
    public class _1099_SA : FormRecord, I_1099_SA { public _1099_SA() : base(5) { } }
    public class _1099_A : FormRecord, I_1099_A { public _1099_A() : base(6) { } }
    public class W_2G : FormRecord, IW_2G { public W_2G() : base(17) { } }
    public class _1099_LTC : FormRecord, I_1099_LTC { public _1099_LTC() : base(5) { } }
    public class _3921 : FormRecord, I_3921 { public _3921() : base(6) { } }
    public class _1099_PATR : FormRecord, I_1099_PATR { public _1099_PATR() : base(13) { } }
    public class _3922 : FormRecord, I_3922 { public _3922() : base(8) { } }
    public class _1099_CAP : FormRecord, I_1099_CAP { public _1099_CAP() : base(3) { } }
    public class _5498_ESA : FormRecord, I_5498_ESA { public _5498_ESA() : base(2) { } }
    public class _5498_SA : FormRecord, I_5498_SA { public _5498_SA() : base(6) { } }
    public class _5498 : FormRecord, I_5498 { public _5498() : base(15) { } }
    public class _1098_E : FormRecord, I_1098_E { public _1098_E() : base(2) { } }
    public class W_2C : FormRecord, IW_2C { public W_2C() : base(20) { } }
    public class _1099_G : FormRecord, I_1099_G { public _1099_G() : base(11) { } }
}
