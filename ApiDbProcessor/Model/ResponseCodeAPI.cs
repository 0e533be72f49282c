namespace ApiDbProcessor.Model
{
    /// <summary>
    /// Result codes sent back to the handheld app in APIMainData.ShResult.
    /// </summary>
    public enum ResponseCodeAPI
    {
        Success = 200,
        ParametersMissing = 400,
        CodeException = 500
    }
}
