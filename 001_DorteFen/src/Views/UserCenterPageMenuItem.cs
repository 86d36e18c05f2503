/*
 * Plain data record for one user-center menu entry, with every property freely settable.
 */
using System;
namespace DorteFen.Views
{
    public class UserCenterPageMenuItem
    {
        public UserCenterPageMenuItem()
        {
        }

        public int Id { get; set; }

        public bool Tapped { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Holds a Type rather than an instance, and nothing here creates it.
        /// </summary>
        public Type TargetType { get; set; }

        public string HeadImage { get; set; }
    }
}
