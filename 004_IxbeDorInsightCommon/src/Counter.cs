namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// 计数器
    /// </summary>
    public static class Counter
    {
        /// <summary>
        /// Starts at uint.MaxValue, so the first increment wraps to 0 and the first number handed
        /// out is 0; later increments keep wrapping after 4294967295.
        /// </summary>
        private static volatile uint _counter = 4294967295;

        private static readonly object _counterLock = new object();

        /// <summary>
        /// 获取下一个数
        /// </summary>
        /// <returns></returns>
        public static uint GetNext()
        {
            // volatile does not make ++ atomic; the lock keeps each read-increment-write whole.
            lock (_counterLock)
            {
                return ++_counter;
            }
        }
    }
}
