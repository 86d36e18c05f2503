namespace DorteFen.Model.Entity
{
    /// <summary>
    /// 一对一课程预约
    /// </summary>
    public class SearchLesson
    {
        /// <summary>
        /// Day and time fields are strings. Start and end are not checked for order here, so an end
        /// before the start is accepted.
        /// </summary>
        public string id { get; set; }
        public string gym_id { get; set; }
        /// <summary>
        /// 预约日期
        /// </summary>
        public string lesson_day { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string day_start_time { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string day_end_time { get; set; }
        /// <summary>
        /// 课时
        /// </summary>
        public string lesson_bits { get; set; }
        /// <summary>
        /// 课程内容
        /// </summary>
        public string lesson_content { get; set; }
    }
}
