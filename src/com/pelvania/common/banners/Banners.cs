namespace com.pelvania.common.banners
{
    /// <summary>
    /// The home screen's banners as banners.json holds them; a higher version replaces older ones.
    /// </summary>
    [System.Serializable]
    public class Banners
    {
        public int version;
        public Banner[] items;
    }

    /// <summary>
    /// One banner; the i-th shows Banners/(i+1).png. Titles may carry TextMeshPro rich-text tags.
    /// </summary>
    [System.Serializable]
    public class Banner
    {
        public int id;
        public string title_es;
        public string title_en;
        public string url;
    }
}
