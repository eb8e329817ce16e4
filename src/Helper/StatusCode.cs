namespace ZenreVo.Helper
{
    /// <summary>
    /// Status codes the backend puts in ApiResponseModel.StatusCode.
    /// </summary>
    public enum StatusCode
    {
        Success = 200,
    }
}
