using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A  non-modal control for displaying content as the page / dialog background
    /// (eg like the background theme transition)
    /// 
    /// </summary>
    [TemplatePart(Name = TransitioningBackgroundControl.PreviousContentPresentationSitePartName, Type = typeof(Grid))]
    [TemplatePart(Name = TransitioningBackgroundControl.CurrentContentPresentationSitePartName, Type = typeof(Grid))]
    [TemplateVisualState(Name = TransitioningBackgroundControl.DefaultTransitionState, GroupName = PresentationGroup)]
    [TemplateVisualState(Name = TransitioningBackgroundControl.NormalState, GroupName = PresentationGroup)]
    public class TransitioningBackgroundControl : Control
    {
        /// <summary>
        /// Must match the VisualStateGroup name in the template. The lookup compares names
        /// ordinally, so case matters.
        /// </summary>
        private const string PresentationGroup = "PresentationStates";

        /// <summary>
        /// TransitionNow snaps to this state before entering the transition state. Going to a state
        /// that is already current does nothing, so this forces the storyboard to run again.
        /// </summary>
        private const string NormalState = "Normal";

        /// <summary>
        /// Normal dissolve effect
        /// </summary>
        public const string DefaultTransitionState = "DefaultTransition";

        /// <summary>
        /// Both presentation parts are optional. If either is missing, StartTransition only stores
        /// the brush and never animates.
        /// </summary>
        internal const string PreviousContentPresentationSitePartName = "PreviousContentPresentationSite";

        internal const string CurrentContentPresentationSitePartName = "CurrentContentPresentationSite";

        /// <summary>
        /// Found by walking up the visual tree in OnApplyTemplate. The walk does not stop early, so
        /// with nested layers the outermost one is kept.
        /// </summary>
        private UpdatingPanningLayer _updatingPanningLayer;

        /// <summary>
        /// Raised only inside the private IsTransitioning setter, so the change callback can tell
        /// this class's own writes from outside SetValue calls.
        /// </summary>
        private bool _allowIsTransitioningWrite;

        /// <summary>
        /// Only the storyboard held here has OnTransitionCompleted attached; the setter moves the
        /// handler when it is replaced.
        /// </summary>
        private Storyboard _currentTransition;

        /// <summary>
        /// Event that is raised when the 
        /// new background has been transitioned
        /// </summary>
        public event RoutedEventHandler TransitionCompleted;

        /// <summary>
        /// Gets or sets the grid that presents the current background.
        /// </summary>
        private Grid CurrentContentPresentationSite
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the grid that presents the previous background.
        /// </summary>
        private Grid PreviousContentPresentationSite
        {
            get;

            set;
        }

        /// <summary>
        /// Gets whether or not the
        /// background is currently in a transition state.
        /// </summary>
        public bool IsTransitioning
        {
            get
            {
                return (bool)this.GetValue(IsTransitioningProperty);
            }
            private set
            {
                // The change callback runs synchronously inside SetValue, so the flag is seen as
                // true only for this write.
                this._allowIsTransitioningWrite = true;
                this.SetValue(IsTransitioningProperty, value);
                this._allowIsTransitioningWrite = false;
            }
        }

        /// <summary>
        /// Identifies the IsTransitioning dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTransitioningProperty =
            DependencyProperty.Register(
                "IsTransitioning",
                typeof(bool),
                typeof(TransitioningBackgroundControl),
                new PropertyMetadata(new PropertyChangedCallback(OnIsTransitioningPropertyChanged))
                );

        /// <summary>
        /// The background
        /// property is changed, if it's OK
        /// @param d the dependency object, should be a transitioning
        /// background control
        /// @param e the args, containing the old value
        /// </summary>
        private static void OnIsTransitioningPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitioningBackgroundControl control = (TransitioningBackgroundControl)d;
            // An outside write is undone through the private setter, which raises the flag. That
            // way the nested callback accepts the revert instead of throwing again.
            if (!control._allowIsTransitioningWrite)
            {
                control.IsTransitioning = (bool)e.OldValue;
                throw new InvalidOperationException("IsTransitioningReadOnly");
            }
        }

        /// <summary>
        /// Gets or sets the
        /// new background
        /// </summary>
        public Brush DynamicBackground
        {
            get
            {
                return this.GetValue(DynamicBackgroundProperty) as Brush;
            }
            set
            {
                this.SetValue(DynamicBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DynamicBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty DynamicBackgroundProperty =
            DependencyProperty.Register(
                "DynamicBackground", 
                typeof(Brush), 
                typeof(TransitioningBackgroundControl), 
                new PropertyMetadata(null, new PropertyChangedCallback(OnDynamicBackgroundPropertyChanged))
                );

        /// <summary>
        /// The background
        /// property is changed, if it's OK
        /// @param d the dependency object, should be a transitioning
        /// background control
        /// @param e the args, containing the old value
        /// </summary>
        private static void OnDynamicBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitioningBackgroundControl control = d as TransitioningBackgroundControl;
            Brush newBrush = e.NewValue as Brush;
            Brush oldBrush = e.OldValue as Brush;
            // Every change, including to or from null, starts a transition from the old brush to
            // the new one.
            control.StartTransition(oldBrush, newBrush);
        }

        /// <summary>
        /// Gets the storyboard for the current transition state.
        /// </summary>
        private Storyboard CurrentTransition
        {
            get
            {
                return _currentTransition;
            }
            set
            {
                // Detach the old storyboard so it can no longer end a transition that belongs to
                // the new one.
                if (_currentTransition != null)
                {
                    _currentTransition.Completed -= this.OnTransitionCompleted;
                }
                _currentTransition = value;
                if (_currentTransition != null)
                {
                    _currentTransition.Completed += this.OnTransitionCompleted;
                }
            }
        }

        /// <summary>
        /// Gets or sets the
        /// transition to use
        /// </summary>
        public string Transition
        {
            get
            {
                return this.GetValue(TransitionProperty) as string;
            }
            set
            {
                this.SetValue(TransitionProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Transition dependency property.
        /// </summary>
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register(
                "Transition",
                typeof(string),
                typeof(TransitioningBackgroundControl), 
                new PropertyMetadata(DefaultTransitionState, new PropertyChangedCallback(OnTransitionPropertyChanged))
                );

        /// <summary>
        /// The transition
        /// property is changed, if it's OK
        /// @param d the dependency object, should be a transitioning
        /// background control
        /// @param e the args, containing the old value
        /// </summary>
        private static void OnTransitionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitioningBackgroundControl control = (TransitioningBackgroundControl)d;
            string oldValue = e.OldValue as string;
            string newValue = e.NewValue as string;

            // Abort first, because the running storyboard is about to be detached and would never
            // report completion, leaving IsTransitioning true.
            if (control.IsTransitioning)
            {
                control.AbortTransition();
            }
            
            Storyboard storyboard = control.GetStoryboard(newValue);

            if (storyboard == null)
            {
                // Throw only when the group exists but has no state with that name. Writing
                // oldValue back re-enters this callback and restores the old storyboard. Before
                // the template is applied there is no group, so any name is accepted and checked
                // later in OnApplyTemplate.
                if (TransitioningBackgroundControl.VisualStates.TryGetVisualStateGroup(control, PresentationGroup) != null)
                {
                    control.SetValue(TransitionProperty, oldValue);
                    throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "TransitionNotFound {0}", newValue));
                }
                else
                {
                    control.CurrentTransition = null;
                }
            }
            else
            {
                control.CurrentTransition = storyboard;
            }
        }

        /// <summary>
        /// Gets or sets the restart on contnent property
        /// </summary>
        public bool RestartTransitionOnContentChange
        {
            get
            {
                return (bool)this.GetValue(RestartTransitionOnContentChangeProperty);
            }
            set
            {
                this.SetValue(RestartTransitionOnContentChangeProperty, value);
            }
        }

        /// <summary>
        /// Identifies the RestartTransitionOnContentChange dependency property.
        /// </summary>
        public static readonly DependencyProperty RestartTransitionOnContentChangeProperty =
            DependencyProperty.Register(
                "RestartTransitionOnContentChange", 
                typeof(bool), 
                typeof(TransitioningBackgroundControl), 
                new PropertyMetadata(false, new PropertyChangedCallback(OnRestartTransitionOnContentChangePropertyChanged))
                );

        /// <summary>
        /// The property was changed, if it's OK
        /// @param d the dependency object, should be a transitioning
        /// background control
        /// @param e the args, containing the old value
        /// </summary>
        private static void OnRestartTransitionOnContentChangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitioningBackgroundControl control = (TransitioningBackgroundControl)d;
            control.OnRestartTransitionOnContentChangeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// The restart transition on content change property was changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnRestartTransitionOnContentChangeChanged(bool oldValue, bool newValue)
        {
            // there is nothing we really want to do with this when it is changed
        }

        /// <summary>
        /// Create a new background control state
        /// </summary>
        public TransitioningBackgroundControl()
        {
            this.DefaultStyleKey = typeof(TransitioningBackgroundControl);
        }

        /// <summary>
        /// finds the panning layer and the presentation sites
        /// </summary>
        public override void OnApplyTemplate()
        {
            // A running storyboard belongs to the old template, so return to Normal before
            // replacing it.
            if (this.IsTransitioning)
            {
                this.AbortTransition();
            }

            base.OnApplyTemplate();

            // get the panning layer, that 
            // we're currently inside of
            UIElement element = this;
            // Walks all the way up to the root.
            while (element != null)
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;

                if (element is UpdatingPanningLayer)
                {
                    this._updatingPanningLayer = (UpdatingPanningLayer)element;
                }
            }

            this.PreviousContentPresentationSite = this.GetTemplateChild(PreviousContentPresentationSitePartName) as Grid;
            this.CurrentContentPresentationSite = this.GetTemplateChild(CurrentContentPresentationSitePartName) as Grid;

            if (this.CurrentContentPresentationSite != null)
            {
                // A brush set before the template existed is shown directly, without a transition.
                this.CurrentContentPresentationSite.Background = this.DynamicBackground;
            }

            // get the animation 
            Storyboard storyboard = GetStoryboard(this.Transition);

            // Assigned before the null check, so an unknown name also detaches any earlier
            // storyboard. The name is then reset to the default before throwing.
            this.CurrentTransition = storyboard;
            if (storyboard == null)
            {
                string t = this.Transition;
                this.Transition = DefaultTransitionState;
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "TransitionNotFound {0}", t));
            }

            // Start in Normal without animation.
            VisualStateManager.GoToState(this, NormalState, false);
        }

        /// <summary>
        /// Start the transition
        /// on the background controller
        /// </summary>
        /// <param name="old">the old brush</param>
        /// <param name="newBrush">the new brush</param>
        private void StartTransition(Brush old, Brush newBrush)
        {
            // Before the template is applied, the brush is only kept in the property;
            // OnApplyTemplate shows it later.
            if (this.CurrentContentPresentationSite != null && this.PreviousContentPresentationSite != null)
            {
                this.CurrentContentPresentationSite.Background = newBrush;
                // The outgoing brush goes to the previous site so the storyboard can fade from it
                // to the new one. AbortTransition clears it again.
                this.PreviousContentPresentationSite.Background = old;
                // During a running transition the sites still update, but the storyboard is
                // restarted only when RestartTransitionOnContentChange is true.
                if (!this.IsTransitioning || this.RestartTransitionOnContentChange)
                {
                    ImageBrush imageBrush = newBrush as ImageBrush;
                    if (imageBrush != null)
                    {
                        BitmapImage bitmapImage = imageBrush.ImageSource as BitmapImage;
                        if (bitmapImage != null)
                        {
                            // A BitmapImage may not have loaded yet, so the fade waits for
                            // ImageOpened. If the image never opens, no transition starts.
                            // GoToState returns false when the template has no state with this
                            // name.
                            VisualStateManager.GoToState(this, "LoadingState", false);
                            // The handler runs once, and only while this brush is still the one
                            // shown.
                            EventHandler<RoutedEventArgs> opened = null;
                            opened = (i, ie) =>
                                {
                                    bitmapImage.ImageOpened -= opened;
                                    if (this.CurrentContentPresentationSite.Background == newBrush)
                                    {
                                        this.TransitionNow();
                                    }
                                };
                            bitmapImage.ImageOpened += opened;
                            return;
                        }
                    }

                    this.TransitionNow();
                }
            }
        }

        /// <summary>
        /// Progresses immediately to the
        /// transition state
        /// </summary>
        private void TransitionNow()
        {
            // Set before the storyboard starts; cleared again in AbortTransition.
            this.IsTransitioning = true;
            VisualStateManager.GoToState(this, NormalState, false);
            VisualStateManager.GoToState(this, this.Transition, true);
        }

        /// <summary>
        /// Fires when the transition has
        /// completed
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event</param>
        private void OnTransitionCompleted(object sender, EventArgs e)
        {
            // Once the new background is fully shown, the panning layer recomputes its wrap
            // rectangles.
            if (this._updatingPanningLayer != null)
            {
                this._updatingPanningLayer.RefreshEdges();
            }

            // Normal completion also goes through AbortTransition: back to Normal, IsTransitioning
            // false, previous brush released.
            this.AbortTransition();
            
            RoutedEventHandler handler = this.TransitionCompleted;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Aborts the transition, returning
        /// to normal state
        /// </summary>
        public void AbortTransition()
        {
            VisualStateManager.GoToState(this, NormalState, false);
            this.IsTransitioning = false;
            if (this.PreviousContentPresentationSite != null)
            {
                this.PreviousContentPresentationSite.Background = null;
            }
        }

        /// <summary>
        /// Gets the storyboard
        /// </summary>
        /// <param name="newTransition">the new transition</param>
        /// <returns>the storyboard of the state with that name, or null</returns>
        private Storyboard GetStoryboard(string newTransition)
        {
            // Null when the template is not applied, has no such group, or has no state with that
            // name. With duplicate state names the first one wins.
            VisualStateGroup group = TransitioningBackgroundControl.VisualStates.TryGetVisualStateGroup(this, PresentationGroup);
            Storyboard storyboard = null;
            if (group != null)
            {
                storyboard = 
                    (from state in @group.States.OfType<VisualState>()
                     where state.Name == newTransition
                     select state.Storyboard
                     ).FirstOrDefault();
            }
            return storyboard;
        }

        /// <summary>
        /// Contains helpers for moving the control
        /// between visual states and looking up visual state groups.
        /// </summary>
        internal static class VisualStates
        {
            /// <summary>
            /// Instructs the VisualStateManager to attempt to transition this control
            /// into one of the specified states.  The first state to be successfully
            /// entered will be used.
            /// </summary>
            /// <param name="control">
            /// The control to transition.
            /// </param>
            /// <param name="useTransitions">
            /// True to use transitions when updating the visual state, false to
            /// snap directly to the new visual state.
            /// </param>
            /// <param name="stateNames">
            /// An odered list of state names to transition into.
            /// </param>
            internal static void GoToState(Control control, bool useTransitions, params string[] stateNames)
            {
                // These checks run only in debug builds.
                Debug.Assert(control != null, "control should not be null!");
                Debug.Assert(stateNames != null, "stateNames should not be null!");
                Debug.Assert(stateNames.Length > 0, "stateNames should not be empty!");

                foreach (string name in stateNames)
                {
                    if (VisualStateManager.GoToState(control, name, useTransitions))
                    {
                        break;
                    }
                }
            }

            /// <summary>
            /// Gets the FrameworkElement child of the provided DependencyObject.
            /// </summary>
            /// <param name="dependencyObject">
            /// The DependencyObject to get the root from.
            /// </param>
            /// <returns>
            /// The first FrameworkElement child of the DependencyObject, if it
            /// has one, otherwise null.
            /// </returns>
            internal static FrameworkElement GetImplementationRoot(DependencyObject dependencyObject)
            {
                Debug.Assert(dependencyObject != null, "DependencyObject should not be null.");

                // Only a root with exactly one child counts. Zero or several children give null,
                // and then no visual state group is found.
                return (1 == VisualTreeHelper.GetChildrenCount(dependencyObject)) ? VisualTreeHelper.GetChild(dependencyObject, 0) as FrameworkElement : null;
            }

            /// <summary>
            /// Tries to retrieve the VisualStateGroup with the given name.
            /// </summary>
            /// <param name="dependencyObject">
            /// The DependencyObject to retrieve the specified VisualStateGroup from.
            /// </param>
            /// <param name="groupName">
            /// The name of the VisualStateGroup to retrieve.
            /// </param>
            /// <returns>
            /// Reference to VisualStateGroup if found, null if not.
            /// </returns>
            internal static VisualStateGroup TryGetVisualStateGroup(DependencyObject dependencyObject, string groupName)
            {
                FrameworkElement implementationRoot = GetImplementationRoot(dependencyObject);

                if (null == implementationRoot)
                {
                    return null;
                }

                return (from @group in VisualStateManager.GetVisualStateGroups(implementationRoot).OfType<VisualStateGroup>()
                        where string.CompareOrdinal(groupName, @group.Name) == 0
                        select @group).FirstOrDefault();
            }
        }
    }
}
