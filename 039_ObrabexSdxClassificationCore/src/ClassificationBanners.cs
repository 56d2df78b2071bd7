namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// Banner styles for Headers, Footers and Watermarking
    /// Properties may be either directly assigned, or via a css or map style string.
    /// </summary>
    public class ClassificationBanners
    {
        public LabelStyle HeaderStyle { get; } = new LabelStyle();

        public LabelStyle FooterStyle { get; } = new LabelStyle();

        public LabelStyle WatermarkStyle { get; } = new LabelStyle();

        /// <summary>
        /// Default styles for header/footer/watermark
        /// </summary>
        public ClassificationBanners() { }

        /// <summary>
        /// Allows passing in header/footer styles as well.
        /// </summary>
        /// <param name="defaultStyle"></param>
        /// <param name="headerStyle"></param>
        /// <param name="footerStyle"></param>
        /// <param name="watermarkStyle"></param>
        public ClassificationBanners(string defaultStyle, string headerStyle = null, string footerStyle = null, string watermarkStyle = null)
        {
            // Each style already holds the LabelStyle defaults. The shared style is applied first,
            // so the per-banner string applied second overrides any key that both set. A null
            // string changes nothing.
            HeaderStyle.Apply(defaultStyle);
            HeaderStyle.Apply(headerStyle);

            FooterStyle.Apply(defaultStyle);
            FooterStyle.Apply(footerStyle);

            WatermarkStyle.Apply(defaultStyle);
            WatermarkStyle.Apply(watermarkStyle);
        }

        /// <summary>
        /// Neither constructor sets the banner texts, so they stay null until assigned.
        /// </summary>
        public string HeaderText { get; set; }
        public string FooterText { get; set; }
        public string WatermarkText { get; set; }

    }
}
