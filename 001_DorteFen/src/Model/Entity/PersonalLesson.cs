namespace DorteFen.Model.Entity
{
    /// <summary>
    /// used_hours and total_hours are strings. Comparing them as text orders "10" before "9", so
    /// parse them before computing the remaining hours.
    /// </summary>
    public class PersonalLesson
    {
        /// <summary>
        /// 预约编号
        /// </summary>
        public string lesson_id { get; set; }
        /// <summary>
        /// 健身房编号
        /// </summary>
        public string gym_id { get; set; }
        /// <summary>
        /// 健身房名称
        /// </summary>
        public string gym_name { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        public string user_id { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string user_name { get; set; }
        /// <summary>
        /// 教练编号
        /// </summary>
        public string coach_id { get; set; }
        /// <summary>
        /// 教练姓名
        /// </summary>
        public string coach_name { get; set; }
        /// <summary>
        /// 已上课时
        /// </summary>
        public string used_hours { get; set; }
        /// <summary>
        /// 总课课时
        /// </summary>
        public string total_hours { get; set; }
        /// <summary>
        /// 课程名称
        /// </summary>
        public string lesson_name { get; set; }
    }
}
