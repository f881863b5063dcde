namespace ZenneNix.Model
{
    /// <summary>
    /// スクロールバーの有無
    /// </summary>
    public enum Scroll
    {
        Yes,
        No
    }

    /// <summary>
    /// 集中エリアの位置
    /// </summary>
    public enum CoomandLayout
    {
        Fill,
        None,
        Upper,
        Lower,
        Left,
        Right
    }

    /// <summary>
    /// ラベルの位置
    /// </summary>
    public enum LabelLayout
    {
        Top,
        Center,
        Bottom
    }
}
