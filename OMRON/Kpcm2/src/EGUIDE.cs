namespace OMRON
{
    /// <summary>
    /// オンラインガイド有無
    /// </summary>
    public enum EGUIDE
    {
        /// <summary>
        /// Values are set explicitly so that stored numbers keep their meaning if members are
        /// reordered.
        /// </summary>
        None = 0,           // オンラインガイドなし
        Guide = 1           // オンラインガイドあり
    }
    
}
