namespace CameraSurveyProgram
{
    /// <summary>
    /// The explicit -1 makes the values Unconfirmed = 0, Agreement = 1 and Non_Agreement = 2.
    /// </summary>
    public enum AgreeState
    {
        /// <summary>
        /// エラー
        /// </summary>
        AgreeError = -1,
        /// <summary>
        /// 未確認
        /// </summary>
        Unconfirmed,
        /// <summary>
        /// 同意
        /// </summary>
        Agreement,
        /// <summary>
        /// 不同意
        /// </summary>
        Non_Agreement,
    }
}
