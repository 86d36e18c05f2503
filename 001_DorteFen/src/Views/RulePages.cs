using DorteFen.Controller.Http;

namespace DorteFen.Views
{
    // The rule pages: pages of the file server, shown as InfoDetailPage shows a message.

    public class ScoreRulePage : InfoDetailPage
    {
        public ScoreRulePage() : base(RemoteUrl.FileUrl + "/resources/html/jifenguize.html", "积分规则") { }
    }

    public class RiskAssessmentPage : InfoDetailPage
    {
        public RiskAssessmentPage() : base(RemoteUrl.FileUrl + "/resources/html/fengxianpinggu.html", "运动风险自我评估") { }
    }

    public class PurchaseNoticePage : InfoDetailPage
    {
        public PurchaseNoticePage() : base(RemoteUrl.FileUrl + "/resources/html/goukaxuzhi.html", "购卡须知") { }
    }
}
