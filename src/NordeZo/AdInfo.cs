/*
 * Holds one ad's fields as plain strings. The constructor sets them once and the private setters
 * keep them read-only after that.
 */
namespace NordeZo
{
    /// <summary>
    /// One shopping ad parsed from the ad feed.
    /// </summary>
    class AdInfo
    {
        /// <summary>
        /// Stores each argument as given, with no parsing, trimming or null checks. A field missing
        /// from the feed therefore stays whatever the caller passed.
        /// </summary>
        public AdInfo(string mall, string product, string price, string coupon, string delivery, string point, string card, string img60, string img100, string img150, string img200, string targetUrl)
        {
            Mall = mall;
            Product = product;
            Price = price;
            Coupon = coupon;
            Delivery = delivery;
            Point = point;
            Card = card;
            Img60 = img60;
            Img100 = img100;
            Img150 = img150;
            Img200 = img200;
            TargetUrl = targetUrl;
        }

        public string Mall { get; private set; }
        public string Product { get; private set; }
        /// <summary>
        /// Price, Point and the other amounts stay text, so formatting them for display is up to
        /// the code that shows the ad.
        /// </summary>
        public string Price { get; private set; }
        public string Coupon { get; private set; }
        public string Delivery { get; private set; }
        public string Point { get; private set; }
        public string Card { get; private set; }
        public string Img60 { get; private set; }
        public string Img100 { get; private set; }
        public string Img150 { get; private set; }
        public string Img200 { get; private set; }
        public string TargetUrl { get; private set; }
    }
}
