/*
 * Rule record that pairs an event (type, state, condition and resource ids) with an action (type,
 * params and target resource ids), plus a schedule, an aggregation period, a comment and disabled
 * and system flags.
 */
namespace ELLEDEX.COMMON
{
    public class nxRule
    {
        public string actionParams { get; set; }
        public string[] actionResourceIds { get; set; }
        public string actionType { get; set; }
        public int aggregationPeriod { get; set; }
        public string comment { get; set; }
        public bool disabled { get; set; }
        public string eventCondition { get; set; }
        /// <summary>
        /// object[], whereas actionResourceIds is string[], so these elements need casting.
        /// </summary>
        public object[] eventResourceIds { get; set; }
        public string eventState { get; set; }
        public string eventType { get; set; }
        public string id { get; set; }
        public string schedule { get; set; }
        public bool system { get; set; }
    }
}
