/*
 * A popup page that offers a fixed two-level list of regions, where some entries carry child
 * entries. The constructor loads the XAML, preselects the second entry and binds the page to
 * itself, so the markup reads Datas and Selected straight from these properties.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CityListPage : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// A plain auto-property with no change notification, so a binding reads it once unless it
        /// writes back itself.
        /// </summary>
        public DataPickerItem Selected { get; set; }
        /// <summary>
        /// Getter-only and built once per page instance; entries without Children leave it null.
        /// </summary>
        public IEnumerable<DataPickerItem> Datas { get; } = new List<DataPickerItem>
        {
            new DataPickerItem
            {
                ID = 1, Name = "北京市"
            },
            new DataPickerItem
            {
                ID = 1, Name = "天津市"
            },
            new DataPickerItem
            {
                ID = 1, Name = "河北省", Children = new List<DataPickerItem>
                {
                    new DataPickerItem { Name = "石家庄市" },
                    new DataPickerItem { Name = "唐山市" },
                    new DataPickerItem { Name = "秦皇岛市" },
                    new DataPickerItem { Name = "邯郸市" },
                    new DataPickerItem { Name = "邢台市" },
                }
            },
            new DataPickerItem
            {
                ID = 1, Name = "山西省", Children = new List<DataPickerItem>
                {
                    new DataPickerItem { Name = "太原市" },
                    new DataPickerItem { Name = "大同市" },
                    new DataPickerItem { Name = "阳泉市" },
                    new DataPickerItem { Name = "长治市" },
                    new DataPickerItem { Name = "晋城市" },
                }
            },
            new DataPickerItem
            {
                ID = 1, Name = "上海市"
            },
            new DataPickerItem
            {
                ID = 1, Name = "广州市"
            },
            new DataPickerItem
            {
                ID = 1, Name = "重庆市"
            }
        };

        public CityListPage()
		{
			InitializeComponent();

            // The fixed list has seven entries, so index 1 always exists. It is set before
            // BindingContext, so bindings see it from the start.
            Selected = Datas.ElementAt(1);

            BindingContext = this;
		}

        public void OnCitySelected()
        {
        }

        public class DataPickerItem
        {
            public int ID { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Null on leaf entries, not empty.
            /// </summary>
            public IEnumerable<DataPickerItem> Children { get; set; }
        }
    }
}
