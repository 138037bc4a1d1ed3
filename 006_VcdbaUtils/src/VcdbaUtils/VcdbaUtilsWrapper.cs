namespace VcdbaUtils
{
    /// <summary>
    /// Empty serializable type; it has no state to serialize.
    /// </summary>
    [System.Serializable]
    public class VcdbaUtilsWrapper
    {
        public VcdbaUtilsWrapper()
        {
        }
    }
}
