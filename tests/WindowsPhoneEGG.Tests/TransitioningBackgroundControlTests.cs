/*
 * Each test builds a fresh Deployment, runs its dispatcher on a worker task and creates a control
 * whose template is applied. Every read or write of the control goes through OnUi, so it runs on
 * the dispatcher thread while failures come back to the test thread. Completion turns the next
 * TransitionCompleted event into a task, and Dispose stops the dispatcher.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Xunit;

namespace WindowsPhoneEGG.Tests
{
    /// <summary>
    /// TransitioningBackgroundControl's rules, on a control with its Generic.xaml template applied
    /// and a running UI queue.
    /// </summary>
    public class TransitioningBackgroundControlTests : IDisposable
    {
        private readonly TransitioningBackgroundControl _control;

        public TransitioningBackgroundControlTests()
        {
            // A new Deployment per test keeps queued work and dispatchers from one test out of the
            // next.
            Deployment.Current = new Deployment();
            Task.Run(() => Deployment.Current.Dispatcher.Run());
            this._control = new TransitioningBackgroundControl();
            // A true result means the template was applied, which Site needs in order to find the
            // named template children.
            Assert.True(this._control.ApplyTemplate());
        }

        public void Dispose()
        {
            Deployment.Current.Dispatcher.Stop();
        }

        [Fact]
        public void NewBrushTransitionsUntilCompletedThenClearsThePreviousSite()
        {
            Brush first = new ImageBrush();
            Brush second = new ImageBrush();
            // Setting a first brush and letting its transition finish means the second change
            // starts from an idle control; this wait is not asserted.
            this.OnUi(() => this._control.DynamicBackground = first);
            this.Completion().Wait(TimeSpan.FromSeconds(5));

            // Subscribing before the second brush is set means its completion event cannot be
            // missed.
            Task completed = this.Completion();
            this.OnUi(() =>
                {
                    this._control.DynamicBackground = second;
                    Assert.True(this._control.IsTransitioning);
                    // While a transition runs, the previous site keeps the old brush; after
                    // completion it is cleared and the current site holds the new brush.
                    Assert.Same(first, this.Site("PreviousContentPresentationSite").Background);
                });
            Assert.True(completed.Wait(TimeSpan.FromSeconds(5)));
            this.OnUi(() =>
                {
                    Assert.False(this._control.IsTransitioning);
                    Assert.Null(this.Site("PreviousContentPresentationSite").Background);
                    Assert.Same(second, this.Site("CurrentContentPresentationSite").Background);
                });
        }

        [Fact]
        public void BitmapBrushWaitsForImageOpened()
        {
            String path = Path.GetTempFileName();
            TaskCompletionSource<Boolean> opened = new TaskCompletionSource<Boolean>();
            this.OnUi(() =>
                {
                    BitmapImage image = new BitmapImage(new Uri(path));
                    this._control.DynamicBackground = new ImageBrush { ImageSource = image };
                    // A bitmap brush must not start a transition as soon as it is set; the
                    // ImageOpened handler records IsTransitioning at the moment the image opens,
                    // which must be true.
                    Assert.False(this._control.IsTransitioning);
                    image.ImageOpened += (sender, e) => opened.SetResult(this._control.IsTransitioning);
                });
            Assert.True(opened.Task.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(opened.Task.Result);
            File.Delete(path);
        }

        [Fact]
        public void OutsideWritesOfIsTransitioningAndUnknownTransitionsAreRefused()
        {
            this.OnUi(() =>
                {
                    // IsTransitioning can be read but not set from outside, so SetValue must throw
                    // and leave the value false.
                    Assert.Throws<InvalidOperationException>(() => this._control.SetValue(TransitioningBackgroundControl.IsTransitioningProperty, true));
                    Assert.False(this._control.IsTransitioning);

                    // An unknown transition name must throw and leave Transition at
                    // "DefaultTransition".
                    Assert.Throws<ArgumentException>(() => this._control.Transition = "NoSuchTransition");
                    Assert.Equal("DefaultTransition", this._control.Transition);
                });
        }

        private Grid Site(String name)
        {
            return (Grid)this._control.GetTemplateChild(name);
        }

        /// <summary>
        /// Each call adds another handler that is never removed; TrySetResult keeps later raises of
        /// the event from throwing on a task that is already complete.
        /// </summary>
        private Task Completion()
        {
            TaskCompletionSource<Boolean> completed = new TaskCompletionSource<Boolean>();
            this._control.TransitionCompleted += (sender, e) => completed.TrySetResult(true);
            return completed.Task;
        }

        /// <summary>
        /// Runs the action on the UI queue and waits for it.
        /// </summary>
        private void OnUi(Action action)
        {
            TaskCompletionSource<Boolean> done = new TaskCompletionSource<Boolean>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        action();
                        done.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                });
            // GetResult rethrows the action's own exception instead of an AggregateException, so
            // assertion failures show as they are; calling OnUi from the dispatcher thread would
            // block forever.
            done.Task.GetAwaiter().GetResult();
        }
    }
}
