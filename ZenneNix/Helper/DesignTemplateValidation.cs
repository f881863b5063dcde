/*
 * Lists the outcomes of checking a design template zip: success or one error kind.
 */
namespace ZenneNix.Helper
{
    /// <summary>
    /// SYMETRODataUtil.ValidateZipFile の結果
    /// </summary>
    public enum DesignTemplateValidation
    {
        Success,
        UnzipError,
        DataTreeError,
        NoYamlError,
        FormatError
    }
}
