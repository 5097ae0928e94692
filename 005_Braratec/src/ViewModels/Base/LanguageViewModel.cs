/*
 * Exposes every piece of on-screen text as a bindable string property and fills each one by asking
 * the language service for the text stored under a fixed key. The constructor takes the service
 * from the toolkit's default container, subscribes to its LanguageChanged event, and then calls
 * Refresh once. After that, each language switch reruns Refresh, and views bound to these
 * properties update through the PropertyChanged notifications raised by the generated setters. The
 * service must be registered in Ioc.Default before this view model is created.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Controls;
using Braratec.Shared.Interfaces;
using System;

namespace Braratec.ViewModels
{
    public partial class LanguageViewModel : ObservableObject
    {

        #region 字段定义
        /// <summary>
        /// Set once in the constructor and used by every Refresh call. Because it is readonly, the
        /// view model stays tied to the one service instance it subscribed to.
        /// </summary>
        readonly ILanguageService languageServices;

        #endregion

        #region 属性定义
        /// <summary>
        /// 最小化
        /// </summary>
        [ObservableProperty]
        string _最小化;

        /// <summary>
        /// 关闭
        /// </summary>
        [ObservableProperty]
        string _关闭;

        /// <summary>
        /// 退出
        /// </summary>
        [ObservableProperty]
        string _退出;

        /// <summary>
        /// 画面调节
        /// </summary>
        [ObservableProperty]
        string _画面调节;
        /// <summary>
        /// 延时拍
        /// </summary>
        [ObservableProperty]
        string _延时拍;

        /// <summary>
        /// 定格
        /// </summary>
        [ObservableProperty]
        string _定格;

        /// <summary>
        /// 网格线
        /// </summary>
        [ObservableProperty]
        string _网格线;

        /// <summary>
        /// 对焦
        /// </summary>
        [ObservableProperty]
        string _对焦;
        /// <summary>
        /// The toolkit generates a public property from each field by dropping the leading
        /// underscore, so _设置 becomes 设置. Views bind to that generated name, and Refresh assigns to
        /// it.
        /// </summary>
        [ObservableProperty]
        string _设置;


        [ObservableProperty]
        string _摄像头切换;
        [ObservableProperty]
        string _分辨率;
        [ObservableProperty]
        string _软件语言;
        [ObservableProperty]
        string _关于;
        [ObservableProperty]
        string _恢复默认;


        /// <summary>
        /// These fields hold label text only, always as strings. Any numeric brightness, contrast
        /// or similar value lives elsewhere.
        /// </summary>
        [ObservableProperty]
        string _亮度;
        [ObservableProperty]
        string _对比度;
        [ObservableProperty]
        string _饱和度;

        [ObservableProperty]
        string _缩放度;

        [ObservableProperty]
        string _色温;
        [ObservableProperty]
        string _暖;
        [ObservableProperty]
        string _标准;
        [ObservableProperty]
        string _冷;
        [ObservableProperty]
        string _画面方向;
        [ObservableProperty]
        string _翻转;
        [ObservableProperty]
        string _向左旋转;
        [ObservableProperty]
        string _向右旋转;
        [ObservableProperty]
        string _镜像;
        [ObservableProperty]
        string _水平镜像;
        [ObservableProperty]
        string _垂直镜像;
        [ObservableProperty]
        string _自动对焦;
        [ObservableProperty]
        string _选择文件路径;

        [ObservableProperty]
        string _相机胶卷;

        [ObservableProperty]
        string _批注;

        [ObservableProperty]
        string _删除;

        [ObservableProperty]
        string _预览;

        [ObservableProperty]
        string _移动;

        [ObservableProperty]
        string _保存;

        [ObservableProperty]
        string _退出预览;

        //在线软件升级
        [ObservableProperty]
        string _发现新版本;
        [ObservableProperty]
        string _正在下载资源;
        [ObservableProperty]
        string _立即更新;
        [ObservableProperty]
        string _取消;
        /// <summary>
        /// An underscore in this name stands where the lookup key has a full-width comma and
        /// question mark, so the property name and the key differ. Renaming one does not rename the
        /// other, and the assignment in Refresh must be kept in step by hand.
        /// </summary>
        [ObservableProperty]
        string _下载完成_是否马上安装;
        [ObservableProperty]
        string _立即安装;
        [ObservableProperty]
        string _下载失败_是否重新下载;
        [ObservableProperty]
        string _重新下载;
        /// <summary>
        /// The key for this field ends with a full-width colon that the field name does not have.
        /// </summary>
        [ObservableProperty]
        string _当前版本;
        [ObservableProperty]
        string _已是最新版本_无需更新;
        [ObservableProperty]
        string _检测到新版本;
        [ObservableProperty]
        string _自动更新;



        //关于
        [ObservableProperty]
        string _版权所有;

        /// <summary>
        /// This field name is its lookup key with the space and hyphen replaced by underscores. The
        /// text shown is whatever the service returns for that key.
        /// </summary>
        [ObservableProperty]
        string _安道云股份有限公司_鄂ICP备18014569号_1;

        [ObservableProperty]
        string _联系地址;

        [ObservableProperty]
        string _东莞市松山湖科技十路5号中天国际金融创新园C区11A栋;

        [ObservableProperty]
        string _联系电话;

        [ObservableProperty]
        string _官方网址;

        //相机
        [ObservableProperty]
        string _未检测到您的摄像头设备;

        [ObservableProperty]
        string _请检查以确保它已正确连接和安装;

        /// <summary>
        /// The lookup key for this field adds a full-width question mark that the identifier cannot
        /// contain.
        /// </summary>
        [ObservableProperty]
        string _是否退出Braratec;

        [ObservableProperty]
        string _确定;

        [ObservableProperty]
        string _重置;
        [ObservableProperty]
        string _选择摄像头;
        [ObservableProperty]
        string _选择分辨率;
        [ObservableProperty]
        string _选择语言;

        [ObservableProperty]
        string _视觉新体验;

        [ObservableProperty]
        string _保存成功;

        [ObservableProperty]
        string _拍照提示音;

        [ObservableProperty]
        string _数码相框;

        [ObservableProperty]
        string _文件快传;

        [ObservableProperty]
        string _橡皮擦;
        [ObservableProperty]
        string _撤销;
        [ObservableProperty]
        string _恢复;
        [ObservableProperty]
        string _对比教学;
        [ObservableProperty]
        string _对比布局;
        [ObservableProperty]
        string _二分屏布局;
        [ObservableProperty]
        string _四宫格布局;
        [ObservableProperty]
        string _退出对比;
        [ObservableProperty]
        string _添加对比内容;

        [ObservableProperty]
        string _相框;

        [ObservableProperty]
        string _旋转;

        [ObservableProperty]
        string _录制结束;
        [ObservableProperty]
        string _延时;

        [ObservableProperty]
        string _拍照;

        [ObservableProperty]
        string _麦克风;

        [ObservableProperty]
        string _麦克风设置;
        [ObservableProperty]
        string _声源;
        [ObservableProperty]
        string _音量;
        [ObservableProperty]
        string _选择声源;

        #endregion



        #region 构造函数
        /// <summary>
        /// The properties are null until Refresh runs. Calling it here means bound views show text
        /// for the current language straight away, instead of waiting for the first
        /// LanguageChanged.
        /// </summary>
        public LanguageViewModel()
        {
            languageServices = Ioc.Default.GetService<ILanguageService>();
            // If no ILanguageService is registered, GetService returns null and this line throws a
            // NullReferenceException before any text is loaded.
            languageServices.LanguageChanged += LanguageServices_LanguageChanged;
            Refresh();
        }


        #endregion



        #region 重写/重载方法

        /// <summary>
        /// Ignores sender and arguments and reloads every text. That is why one parameterless event
        /// is enough for any language switch.
        /// </summary>
        private void LanguageServices_LanguageChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        #endregion


        #region 自定义方法
        /// <summary>
        /// Reassigns every generated property from the service in one pass. Each generated setter
        /// raises PropertyChanged only when the new value differs from the old one. So a refresh
        /// that returns the same text for a key, for example a label that is identical in both
        /// languages, sends no notification for that property.
        /// </summary>
        private void Refresh()
        {
            //最小化
            最小化 = languageServices.GetText("最小化");
            //关闭
            关闭 = languageServices.GetText("关闭");
            //退出
            退出 = languageServices.GetText("退出");
            画面调节 = languageServices.GetText("画面调节");
            延时拍 = languageServices.GetText("延时拍");
            定格 = languageServices.GetText("定格");
            网格线 = languageServices.GetText("网格线");
            对焦 = languageServices.GetText("对焦");
            设置 = languageServices.GetText("设置");

            摄像头切换 = languageServices.GetText("摄像头切换");
            分辨率 = languageServices.GetText("分辨率");
            软件语言 = languageServices.GetText("软件语言");
            关于 = languageServices.GetText("关于");
            恢复默认 = languageServices.GetText("恢复默认");
            亮度 = languageServices.GetText("亮度");
            对比度 = languageServices.GetText("对比度");
            饱和度 = languageServices.GetText("饱和度");
            缩放度 = languageServices.GetText("缩放度");
            色温 = languageServices.GetText("色温");
            暖 = languageServices.GetText("暖");
            标准 = languageServices.GetText("标准");
            冷 = languageServices.GetText("冷");
            画面方向 = languageServices.GetText("画面方向");
            翻转 = languageServices.GetText("翻转");
            向左旋转 = languageServices.GetText("向左旋转");
            向右旋转 = languageServices.GetText("向右旋转");
            镜像 = languageServices.GetText("镜像");
            水平镜像 = languageServices.GetText("水平镜像");
            垂直镜像 = languageServices.GetText("垂直镜像");
            自动对焦 = languageServices.GetText("自动对焦");
            选择文件路径 = languageServices.GetText("选择文件路径");
            相机胶卷 = languageServices.GetText("相机胶卷");
            批注 = languageServices.GetText("批注");
            删除 = languageServices.GetText("删除");
            预览 = languageServices.GetText("预览");
            移动 = languageServices.GetText("移动");
            保存 = languageServices.GetText("保存");
            退出预览 = languageServices.GetText("退出预览");
            //online
            发现新版本 = languageServices.GetText("发现新版本");
            正在下载资源 = languageServices.GetText("正在下载资源");
            立即更新 = languageServices.GetText("立即更新");
            取消 = languageServices.GetText("取消");
            // Traced example: the property 下载完成_是否马上安装 is read with the key 下载完成，是否马上安装？, so its
            // underscore maps to the comma plus question-mark pair in the key.
            下载完成_是否马上安装 = languageServices.GetText("下载完成，是否马上安装？");
            立即安装 = languageServices.GetText("立即安装");
            下载失败_是否重新下载 = languageServices.GetText("下载失败，是否重新下载？");
            重新下载 = languageServices.GetText("重新下载");
            // The keys here end with a full-width colon (当前版本：), while the property is plain 当前版本.
            // A translation file must use the key with the colon for this lookup to match.
            当前版本 = languageServices.GetText("当前版本：");
            已是最新版本_无需更新 = languageServices.GetText("已是最新版本，无需更新");
            // The key has a trailing exclamation mark that the property name lacks.
            检测到新版本 = languageServices.GetText("检测到新版本!");
            自动更新 = languageServices.GetText("自动更新");
            //关于
            版权所有 = languageServices.GetText("版权所有：");
            // Like every other entry, the key is the display text for the default language and
            // also the lookup key, so editing the wording changes the key.
            安道云股份有限公司_鄂ICP备18014569号_1 = languageServices.GetText("安道云股份有限公司 鄂ICP备18014569号-1");
            联系地址 = languageServices.GetText("联系地址：");
            东莞市松山湖科技十路5号中天国际金融创新园C区11A栋 = languageServices.GetText("东莞市松山湖科技十路5号中天国际金融创新园C区11A栋");
            联系电话 = languageServices.GetText("联系电话：");
            官方网址 = languageServices.GetText("官方网址：");
            //相机

            未检测到您的摄像头设备 = languageServices.GetText("未检测到您的摄像头设备");
            请检查以确保它已正确连接和安装 = languageServices.GetText("请检查以确保它已正确连接和安装");
            // This lookup uses a full-width question mark on the key, which the property name
            // cannot carry.
            是否退出Braratec = languageServices.GetText("是否退出Braratec？");


            确定 = languageServices.GetText("确定");
            重置 = languageServices.GetText("重置");
            选择摄像头 = languageServices.GetText("选择摄像头");
            选择分辨率 = languageServices.GetText("选择分辨率");

            选择语言 = languageServices.GetText("选择语言");


            视觉新体验 = languageServices.GetText("视觉新体验");


            保存成功 = languageServices.GetText("保存成功");


            拍照提示音 = languageServices.GetText("拍照提示音");

            数码相框 = languageServices.GetText("数码相框");


            文件快传 = languageServices.GetText("文件快传");

            橡皮擦 = languageServices.GetText("橡皮擦");

            撤销 = languageServices.GetText("撤销");

            恢复 = languageServices.GetText("恢复");

            对比教学 = languageServices.GetText("对比教学");

            对比布局 = languageServices.GetText("对比布局");
            二分屏布局 = languageServices.GetText("二分屏布局");
            四宫格布局 = languageServices.GetText("四宫格布局");

            退出对比 = languageServices.GetText("退出对比");
            添加对比内容 = languageServices.GetText("添加对比内容");

            相框 = languageServices.GetText("相框");

            旋转 = languageServices.GetText("旋转");

            录制结束 = languageServices.GetText("录制结束");


            延时 = languageServices.GetText("延时");

            拍照 = languageServices.GetText("拍照");
            麦克风 = languageServices.GetText("麦克风");
            麦克风设置 = languageServices.GetText("麦克风设置");
            声源 = languageServices.GetText("声源"); 
            音量 = languageServices.GetText("音量");
            // Last assignment in the pass. A new text needs both a field above and a line here.
            // This method passes whatever GetText returns straight through, including for a key
            // the current language does not define.
            选择声源= languageServices.GetText("选择声源");


        }

        #endregion
    }
}
