/*
 * Runs a full-screen photo slideshow that swaps photos by animating two stacked layers: the front
 * layer shows the current photo and the back layer holds the incoming one. StartAnimation moves
 * photoIndex, loads the new photo into the back image, places the back layer and starts a
 * storyboard. When the storyboard finishes, Storyboard_Completed copies the back image into the
 * front layer and resets both layers. In auto-play it then waits PlayInterval seconds and starts
 * the next transition, so the slideshow runs as a loop. Each of these waits uses the shared
 * cancellationTokenSource, which ResetAutoPlay cancels and replaces; swipes and a tool panel that
 * auto-hides handle manual control.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Braratec.Core.Helpers;
using Braratec.Shared.Helpers;
using Braratec.ViewModels;
using WinRT.Interop;

namespace Braratec.Views.Wins;

public sealed partial class PlayPhotosWindow
{
    /// <summary>
    /// Supplies Photos, PhotoOrders, AutoPlay, PlayInterval and PlayAnimation; it is built in the
    /// constructor and must exist before Init runs.
    /// </summary>
    private PlayPhotosViewModel viewModel;
    /// <summary>
    /// Hides the tools panel 5 seconds after the window opens or after the last pointer press.
    /// </summary>
    public DispatcherTimer mouseTimer;
    /// <summary>
    /// Position in PhotoOrders, not in Photos; each photo shown is Photos[PhotoOrders[photoIndex]].
    /// It moves when a transition starts, not when it ends.
    /// </summary>
    private int photoIndex = 0;
    /// <summary>
    /// Guard that allows one transition at a time; Storyboard_Completed and ResetAutoPlay clear it.
    /// </summary>
    private bool isAnimation = false;
    /// <summary>
    /// The last transition built by StartAnimation, kept so ResetAutoPlay and Dispose can stop it.
    /// </summary>
    private Storyboard storyboard;
    private double manipulationStartX;
    /// <summary>
    /// Shared by every pending auto-play delay; a delay that is already waiting keeps the token it
    /// was given, so cancelling this source stops all of them.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    public PlayPhotosWindow()
    {
        InitializeComponent();

        var presenter = FullScreenPresenter.Create();
        AppWindow.SetPresenter(presenter);

        AppWindow.SetIcon(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "logo.ico"));

        // The view model gets this window, and it also becomes the DataContext of root; Init below
        // reads it at once.
        root.DataContext = viewModel = new PlayPhotosViewModel(this);
        Init();
    }

    /// <summary>
    /// 获取下一个照片索引
    /// </summary>
    /// <returns></returns>
    private int GetNextIndex()
    {
        // Wraps forward: with 5 photos, index 4 gives (4 + 1) % 5 = 0. An empty list returns 0 so
        // the modulo never divides by zero.
        if (viewModel.Photos.Count == 0)
            return 0;
        else
            return (photoIndex + 1) % viewModel.Photos.Count;
    }

    /// <summary>
    /// 获取前一个照片索引
    /// </summary>
    /// <returns></returns>
    private int GetPreviousIndex()
    {
        // Count is added before the modulo so the result is never negative: with 5 photos, index 0
        // gives (0 - 1 + 5) % 5 = 4.
        if (viewModel.Photos.Count == 0)
            return 0;
        else
            return (photoIndex - 1 + viewModel.Photos.Count) % viewModel.Photos.Count;
    }

    private void Root_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Detaches the handler from the window content so later Loaded events do not apply the
        // scaling again.
        if (Content is FrameworkElement fe)
            fe.Loaded -= Root_Loaded;

        // Scaling waits for Loaded so root's measured size is available.
        ApplyAutoScale();
    }

    private async void Init()
    {
        mouseTimer = new DispatcherTimer();
        mouseTimer.Interval = TimeSpan.FromSeconds(5);
        mouseTimer.Tick += MouseTimer_Tick;
        // The timer starts at once, so the tools panel hides 5 seconds after opening unless the
        // user presses the screen.
        mouseTimer.Start();

        //相框文件夹为空时没有播放顺序
        if (viewModel.PhotoOrders == null)
            return;

        // Shows PhotoOrders[0] at once without an animation; this matches the starting photoIndex
        // of 0.
        frontImage.Source = new BitmapImage(new Uri(viewModel.Photos[viewModel.PhotoOrders[0]]));

        //显示完第一张照片等待几秒后显示第二张照片
        if (viewModel.AutoPlay)
        {
            try
            {
                // The interval is cast to int and multiplied by 1000 for milliseconds, so 3 gives
                // 3000 ms. ResetAutoPlay can cancel this first wait through the token.
                await Task.Delay((int)viewModel.PlayInterval.Value * 1000, cancellationTokenSource.Token);
                // The setting is mapped to AnimationType by its numeric order: 0 Fade, 1 Reveal, 2
                // SlideLeft, 3 SlideUp, 4 SlideRight.
                StartAnimation((AnimationType)(int)viewModel.PlayAnimation.Value);
            }
            catch (TaskCanceledException) { }
        }
    }

    private void MouseTimer_Tick(object sender, object e)
    {
        tools.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
    }

    /// <summary>
    /// Restarts the auto-play countdown. It stops the running transition and clears the guard so
    /// the next StartAnimation is not dropped. It cancels every pending delay, then starts a fresh
    /// wait when AutoPlay is on.
    /// </summary>
    public async void ResetAutoPlay()
    {
        //先停止播放
        storyboard?.Stop();
        isAnimation = false;
        //取消任务
        cancellationTokenSource?.Cancel();
        // A new source is needed because a cancelled token stays cancelled; without it the next
        // delay would end at once.
        cancellationTokenSource = new CancellationTokenSource();

        if (viewModel.AutoPlay)
        {
            try
            {
                //等待几秒后显示第二张照片
                await Task.Delay((int)viewModel.PlayInterval.Value * 1000, cancellationTokenSource.Token);
                StartAnimation((AnimationType)(int)viewModel.PlayAnimation.Value);
            }
            catch (TaskCanceledException) { }
        }
    }

    private void StartAnimation(AnimationType animationType)
    {
        // Triggers that arrive during a transition are dropped, including swipes.
        if (isAnimation)
            return;

        // With zero or one photo nothing moves, and since Storyboard_Completed never runs, the
        // auto-play loop ends here.
        if (viewModel.Photos.Count <= 1)
            return;

        isAnimation = true;
        frontHost.Opacity = 1;

        //若是右滑，则显示上一张照片
        if (animationType == AnimationType.SlideRight)
        {
            //向前播放
            photoIndex = GetPreviousIndex();
            // Only SlideRight steps back to the previous photo; every other type advances.
            backImage.Source = new BitmapImage(new Uri(viewModel.Photos[viewModel.PhotoOrders[photoIndex]]));
        }
        else
        {
            //向后播放
            photoIndex = GetNextIndex();
            backImage.Source = new BitmapImage(new Uri(viewModel.Photos[viewModel.PhotoOrders[photoIndex]]));
        }

        switch (animationType)
        {
            case AnimationType.SlideLeft:
                // 量好背面层的初始位置（马上要滑进来的）
                backHost.Opacity = 1;
                // Parks the incoming layer one full width to the right, off-screen, so it can
                // slide in leftward.
                backTranslate.X = root.ActualWidth;
                backTranslate.Y = 0;
                storyboard = SwitchLeftAnimation();
                break;
            case AnimationType.SlideRight:
                // 量好背面层的初始位置（马上要滑进来的）
                backHost.Opacity = 1;
                // Parks the incoming layer one width to the left, the mirror of SlideLeft.
                backTranslate.X = -root.ActualWidth;
                backTranslate.Y = 0;
                storyboard = SwitchRightAnimation();
                break;
            case AnimationType.SlideUp:
                // 量好背面层的初始位置（马上要滑进来的）
                backHost.Opacity = 1;
                backTranslate.X = 0;
                // Parks the incoming layer one height below the screen so it can rise into view.
                backTranslate.Y = root.ActualHeight;
                storyboard = SwitchUpAnimation();
                break;
            case AnimationType.Fade:
                backTranslate.X = 0;
                backTranslate.Y = 0;
                // The incoming layer starts invisible and fades in only after the front layer has
                // faded out.
                backHost.Opacity = 0;
                storyboard = SwitchFadeAnimation();
                break;
            case AnimationType.Reveal:
                // The animation's From of 0 overrides this opacity while it runs, so the new photo
                // fades in over the old one.
                backHost.Opacity = 1;
                backTranslate.X = 0;
                backTranslate.Y = 0;

                storyboard = SwitchRevealAnimation();
                break;
        }

        // storyboard stays the previous one or null only if the value matches no case.
        storyboard?.Begin();
    }

    /// <summary>
    /// 右滑
    /// </summary>
    /// <returns></returns>
    private Storyboard SwitchRightAnimation()
    {
        Storyboard storyboard = new Storyboard();
        // With FillBehavior.Stop the animated properties return to their base values when the
        // timeline ends. That is why Storyboard_Completed sets the final state itself.
        storyboard.FillBehavior = Microsoft.UI.Xaml.Media.Animation.FillBehavior.Stop;

        // 正面层（旧照片）动画
        // 旧照片层从当前X轴位置往右滑出去
        DoubleAnimation animation1 = new DoubleAnimation
        {
            Duration = new Duration(TimeSpan.FromSeconds(2)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = 0, // 当前位置
            To = root.ActualWidth, // 滑出去
        };
        // The translate is animated through the named "X" property; EnableDependentAnimation is
        // needed for this layout-affecting animation to run.
        Storyboard.SetTarget(animation1, frontTranslate);
        Storyboard.SetTargetProperty(animation1, "X");
        storyboard.Children.Add(animation1);

        // 背面层（新照片）动画
        // 新照片层从左侧往右滑进来
        DoubleAnimation animation2 = new DoubleAnimation
        {
            Duration = new Duration(TimeSpan.FromSeconds(2)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = -root.ActualWidth,
            To = 0,
        };
        Storyboard.SetTarget(animation2, backTranslate);
        Storyboard.SetTargetProperty(animation2, "X");
        storyboard.Children.Add(animation2);

        // Each transition builds a new storyboard with its own Completed handler, so handlers
        // never pile up on one instance.
        storyboard.Completed += Storyboard_Completed;

        return storyboard;
    }

    /// <summary>
    /// 左滑
    /// </summary>
    /// <returns></returns>
    private Storyboard SwitchLeftAnimation()
    {
        Storyboard storyboard = new Storyboard();
        storyboard.FillBehavior = Microsoft.UI.Xaml.Media.Animation.FillBehavior.Stop;

        // 正面层（旧照片）动画
        // 旧照片层从当前X轴位置往左滑出去
        DoubleAnimation animation1 = new DoubleAnimation
        {
            Duration = new Duration(TimeSpan.FromSeconds(2)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = 0, // 当前位置
            To = -root.ActualWidth, // 滑出去
        };
        Storyboard.SetTarget(animation1, frontTranslate);
        Storyboard.SetTargetProperty(animation1, "X");
        storyboard.Children.Add(animation1);

        // 背面层（新照片）动画
        // 新照片层从右侧往左滑进来
        DoubleAnimation animation2 = new DoubleAnimation
        {
            Duration = new Duration(TimeSpan.FromSeconds(2)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = root.ActualWidth, // 右侧
            To = 0, // 滑回
        };
        Storyboard.SetTarget(animation2, backTranslate);
        Storyboard.SetTargetProperty(animation2, "X");
        storyboard.Children.Add(animation2);

        storyboard.Completed += Storyboard_Completed;

        return storyboard;
    }

    private Storyboard SwitchUpAnimation()
    {
        Storyboard storyboard = new Storyboard();
        storyboard.FillBehavior = Microsoft.UI.Xaml.Media.Animation.FillBehavior.Stop;

        // 正面层（旧照片）动画
        // 旧照片层从当前Y轴位置往上滑出去
        DoubleAnimation animation1 = new DoubleAnimation
        {
            Duration = new Duration(TimeSpan.FromSeconds(2)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = 0, // 当前位置
            To = -root.ActualHeight, // 滑出去
        };
        Storyboard.SetTarget(animation1, frontTranslate);
        Storyboard.SetTargetProperty(animation1, "Y");
        storyboard.Children.Add(animation1);

        // 背面层（新照片）动画
        // 新照片层从底部往上滑进来
        DoubleAnimation animation2 = new DoubleAnimation
        {
            Duration = new Duration(TimeSpan.FromSeconds(2)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = root.ActualHeight, // 底部
            To = 0,
        };
        Storyboard.SetTarget(animation2, backTranslate);
        Storyboard.SetTargetProperty(animation2, "Y");
        storyboard.Children.Add(animation2);

        storyboard.Completed += Storyboard_Completed;

        return storyboard;
    }

    private Storyboard SwitchFadeAnimation()
    {
        Storyboard storyboard = new Storyboard();
        storyboard.FillBehavior = Microsoft.UI.Xaml.Media.Animation.FillBehavior.Stop;

        // 正面层（旧照片） 淡出
        DoubleAnimation animation1 = new DoubleAnimation
        {
            BeginTime = TimeSpan.FromSeconds(0),
            Duration = new Duration(TimeSpan.FromSeconds(1)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = 1,
            To = 0,
        };
        // The front layer fades out during the first second; the back layer starts at 1 s, so the
        // whole change lasts 2 s like the slides.
        Storyboard.SetTarget(animation1, frontHost);
        Storyboard.SetTargetProperty(animation1, "Opacity");
        storyboard.Children.Add(animation1);

        // 背面层（新照片） 淡入
        DoubleAnimation animation2 = new DoubleAnimation
        {
            BeginTime = TimeSpan.FromSeconds(1),
            Duration = new Duration(TimeSpan.FromSeconds(1)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = 0,
            To = 1,
        };
        Storyboard.SetTarget(animation2, backHost);
        Storyboard.SetTargetProperty(animation2, "Opacity");
        storyboard.Children.Add(animation2);

        storyboard.Completed += Storyboard_Completed;

        return storyboard;
    }

    /// <summary>
    /// 正反转
    /// </summary>
    /// <returns></returns>
    private Storyboard SwitchRevealAnimation()
    {
        Storyboard storyboard = new Storyboard();
        storyboard.FillBehavior = Microsoft.UI.Xaml.Media.Animation.FillBehavior.Stop;

        // Only the back layer is animated: the old photo stays in place while the new one fades in
        // over it.
        DoubleAnimation animation = new DoubleAnimation
        {
            Duration = new Duration(TimeSpan.FromSeconds(2)),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            From = 0,
            To = 1,
        };
        Storyboard.SetTarget(animation, backHost);
        Storyboard.SetTargetProperty(animation, "Opacity");
        storyboard.Children.Add(animation);

        storyboard.Completed += Storyboard_Completed;

        return storyboard;
    }

    /// <summary>
    /// Ends a transition and, in auto-play, schedules the next one, which closes the loop started
    /// in Init.
    /// </summary>
    private async void Storyboard_Completed(object sender, object e)
    {
        //动画完全后重置状态
        if (sender is Storyboard t)
        {
            t?.Stop();
            // Clearing the children releases the animations' targets; setting t to null only
            // clears the local variable.
            t?.Children.Clear();
            t = null;
        }

        // The back layer is hidden before the front layer takes its image, so the same photo is
        // never shown twice offset.
        backHost.Opacity = 0;
        //让正面层（旧照片）显示新照片
        frontImage.Source = backImage.Source;
        // Translates are zeroed explicitly so the next slide begins from the origin.
        frontTranslate.X = 0;
        frontTranslate.Y = 0;
        frontHost.Opacity = 1;

        isAnimation = false;

        if (viewModel.AutoPlay)
        {
            try
            {
                // The token is read now, so a ResetAutoPlay during this wait cancels it and starts
                // its own countdown.
                await Task.Delay((int)viewModel.PlayInterval.Value * 1000, cancellationTokenSource.Token);
                StartAnimation((AnimationType)(int)viewModel.PlayAnimation.Value);
            }
            catch (TaskCanceledException) { }
        }
    }

    /// <summary>
    /// Fixes root to the default logical size and scales it to the real size. ScaleX reduces to
    /// root.ActualWidth / DpiUtils.DefaultWidth, and ScaleY to root.ActualHeight /
    /// DpiUtils.DefaultHeight.
    /// </summary>
    private void ApplyAutoScale()
    {
        if (root == null)
            return;

        //获取宽度比例系数
        double dpiX = DpiUtils.DefaultWidth / DpiUtils.Width;
        double dpiY = DpiUtils.DefaultHeight / DpiUtils.Height; // 高度比例系数

        // 强制在最外层（或内容页）应用默认逻辑尺寸
        root.Width = DpiUtils.DefaultWidth;
        root.Height = DpiUtils.DefaultHeight;

        // The top-left origin makes the scaled content grow from the corner and stay aligned to
        // the window.
        root.RenderTransformOrigin = new Windows.Foundation.Point(0f, 0f);

        // 设置下缩放
        root.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform()
        {
            ScaleX = root.ActualWidth / DpiUtils.Width / dpiX,
            ScaleY = root.ActualHeight / DpiUtils.Height / dpiY
        };
    }

    /// <summary>
    /// Builds the window under the given native owner handle. On close it disposes the view model
    /// and the window's timer, images and storyboard.
    /// </summary>
    public static PlayPhotosWindow CreateWithOwner(nint owner)
    {
        var window = new PlayPhotosWindow();
        OwnerHelper.SetOwner(WindowNative.GetWindowHandle(window), owner);

        window.Closed += (s, e) =>
        {
            window.viewModel.Dispose();
            window.Dispose();
        };

        return window;
    }

    private void backImage_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
    {
        manipulationStartX = e.Position.X;
    }

    private void backImage_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
    {
        // A positive delta means the finger moved right, which shows the previous photo. For
        // example, -150 passes the 100-pixel threshold and advances.
        var deltaX = e.Position.X - manipulationStartX;

        //只有在手动播放的时候才能使用左右滑动功能
        if (Math.Abs(deltaX) > 100 && !viewModel.AutoPlay)
        {
            if (deltaX > 0)
                StartAnimation(AnimationType.SlideRight);
            else
                StartAnimation(AnimationType.SlideLeft);
        }
    }

    public void Dispose()
    {
        // Stops the tools timer and releases both image sources so the bitmaps are no longer
        // referenced.
        mouseTimer?.Stop();

        backImage.Source = null;
        frontImage.Source = null;

        storyboard?.Stop();
    }

    private void root_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
    }

    private void root_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Restarting the timer gives the tools panel a fresh 5 seconds each time the screen is
        // pressed.
        mouseTimer.Stop();
        mouseTimer.Start();
        tools.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
    }

    public void ShowToast()
    {
        toast.ShowToast("", false);
    }

    private void Window_Closed(object sender, WindowEventArgs args)
    {
        // Background music is stopped when the window closes.
        BackgroundMusicHelper.StopAudio();
    }

    /// <summary>
    /// The member order sets the numeric values that Init and the other callers cast from
    /// PlayAnimation, so reordering would change which animation a saved setting selects.
    /// </summary>
    public enum AnimationType
    {
        Fade, //淡入淡出
        Reveal, //正反转
        SlideLeft, //左滑
        SlideUp, //上滑
        SlideRight, //右滑
    }
}
