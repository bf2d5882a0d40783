namespace PokerShowdown_WPF
{
    /// <summary>
    /// A value and how often it occurs, as ViewModel.DetermineMyPlayerName ranks player names.
    /// </summary>
    public class MetricCount<TMetric, TCount>
    {
        public MetricCount(TMetric metric, TCount count)
        {
            Metric = metric;
            Count = count;
        }

        public TMetric Metric { get; private set; }
        public TCount Count { get; private set; }
    }
}
