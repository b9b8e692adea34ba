/*
 * Models a paged list of payment URLs. Each item in data has a type, an id and attributes carrying
 * url, scope, operation and target. links holds the paging references.
 */
using System.Collections.Generic;

namespace DradeZo
{
    public class PaymentUrlAttributes
    {
        public string url { get; set; }
        public string scope { get; set; }
        public string operation { get; set; }
        public string target { get; set; }
    }

    public class PaymentUrlDatum
    {
        public PaymentUrlAttributes attributes { get; set; }
        public string type { get; set; }
        public string id { get; set; }
    }

    public class PaymentUrlLinks
    {
        /// <summary>
        /// next and prev are typed as object, so they accept null or any JSON value, while self and
        /// first are strings.
        /// </summary>
        public object next { get; set; }
        public string self { get; set; }
        public object prev { get; set; }
        public string first { get; set; }
    }

    public class PaymentUrlResponse
    {
        public List<PaymentUrlDatum> data { get; set; }
        public PaymentUrlLinks links { get; set; }
    }
}
