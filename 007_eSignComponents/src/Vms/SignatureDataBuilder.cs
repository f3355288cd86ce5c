/*
 * Collects signer details through WPF dependency properties so that views can bind to them two-way
 * by default, and mirrors every change into one SignatureData object created in the constructor.
 * Each property's change callback copies the new value into the matching SignatureData member. It
 * then raises PropertyChanged for SignatureData as a whole rather than for the individual
 * property, so consumers bound to SignatureData re-read the same object. The builder never
 * replaces that object after construction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using eSign.Core.Signatures;

namespace eSign.Components.Vms
{
    class SignatureDataBuilder
        : DependencyObject, INotifyPropertyChanged
    {
        public SignatureDataBuilder()
        {
            // The signing time starts as the construction time, in both SignatureData and the
            // dependency property, rather than the property's registration-time default.
            SignatureData = new SignatureData()
            {
                SignedTime = DateTime.Now
            };
            // SignatureData must already exist here, because setting SignedTime can run
            // SignedTimeChanged, which writes into builder.SignatureData.
            SignedTime = SignatureData.SignedTime;
        }
        /// <summary>
        /// Registered with a null default, so the string properties read null until set.
        /// SignatureData's matching members are not touched until the first real change.
        /// </summary>
        public static DependencyProperty SignedByProperty =
            DependencyProperty.Register(nameof(SignedBy), typeof(string), typeof(SignatureDataBuilder),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(SignedByChanged)));

        /// <summary>
        /// nameof ties the registered name to the CLR property, so bindings must use the spelling
        /// Orgnization, and renaming the property also changes the registered name.
        /// </summary>
        public static DependencyProperty OrgnizationProperty =
    DependencyProperty.Register(nameof(Orgnization), typeof(string), typeof(SignatureDataBuilder),
        new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OrgnizationChanged)));

        public static DependencyProperty ReasonProperty =
DependencyProperty.Register(nameof(Reason), typeof(string), typeof(SignatureDataBuilder),
    new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        new PropertyChangedCallback(ReasonChanged)));

        public static DependencyProperty LocationProperty =
DependencyProperty.Register(nameof(Location), typeof(string), typeof(SignatureDataBuilder),
    new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        new PropertyChangedCallback(LocationChanged)));

        public static DependencyProperty EmailProperty =
DependencyProperty.Register(nameof(Email), typeof(string), typeof(SignatureDataBuilder),
    new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        new PropertyChangedCallback(EmailChanged)));

        /// <summary>
        /// This default is evaluated once, when the type registers the property, so the
        /// constructor replaces it with the construction time.
        /// </summary>
        public static DependencyProperty SignedTimeProperty =
DependencyProperty.Register(nameof(SignedTime), typeof(DateTime), typeof(SignatureDataBuilder),
    new FrameworkPropertyMetadata(DateTime.Now,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        new PropertyChangedCallback(SignedTimeChanged)));

        /// <summary>
        /// WPF calls this only when the effective value changes, so setting the same string twice
        /// updates SignatureData and notifies only once. d is the builder whose property changed.
        /// </summary>
        private static void SignedByChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var builder = d as SignatureDataBuilder;
            builder.SignatureData.SignedBy = (string)e.NewValue;

            // The event names SignatureData rather than SignedBy; bindings to SignedBy itself are
            // updated by the dependency property system, not by this event.
            builder.NotifyPropertyChanged(nameof(SignatureData));
        }

        private static void OrgnizationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var builder = d as SignatureDataBuilder;
            builder.SignatureData.Orgnization = (string)e.NewValue;

            builder.NotifyPropertyChanged(nameof(SignatureData));
        }

        private static void ReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var builder = d as SignatureDataBuilder;
            builder.SignatureData.Reason = (string)e.NewValue;

            builder.NotifyPropertyChanged(nameof(SignatureData));
        }

        private static void LocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var builder = d as SignatureDataBuilder;
            builder.SignatureData.Location = (string)e.NewValue;

            builder.NotifyPropertyChanged(nameof(SignatureData));
        }

        private static void EmailChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var builder = d as SignatureDataBuilder;
            builder.SignatureData.Email = (string)e.NewValue;

            builder.NotifyPropertyChanged(nameof(SignatureData));
        }

        /// <summary>
        /// When the constructor's assignment differs from the registered default, this runs during
        /// construction and writes the same time back into SignatureData.
        /// </summary>
        private static void SignedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var builder = d as SignatureDataBuilder;
            builder.SignatureData.SignedTime = (DateTime)e.NewValue;

            builder.NotifyPropertyChanged(nameof(SignatureData));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SignatureData SignatureData { get; private set; }

        /// <summary>
        /// Each CLR wrapper only forwards to GetValue and SetValue. Bindings use the dependency
        /// property directly, so any logic added to these accessors would be bypassed by them.
        /// </summary>
        public string SignedBy
        {
            get
            {
                return (string)GetValue(SignedByProperty);
            }
            set
            {
                SetValue(SignedByProperty, value);
            }
        }

        public string Orgnization
        {
            get
            {
                return (string)GetValue(OrgnizationProperty);
            }
            set
            {
                SetValue(OrgnizationProperty, value);
            }
        }

        public string Reason
        {
            get
            {
                return (string)GetValue(ReasonProperty);
            }
            set
            {
                SetValue(ReasonProperty, value);
            }
        }

        public string Location
        {
            get
            {
                return (string)GetValue(LocationProperty);
            }
            set
            {
                SetValue(LocationProperty, value);
            }
        }

        public string Email
        {
            get
            {
                return (string)GetValue(EmailProperty);
            }
            set
            {
                SetValue(EmailProperty, value);
            }
        }

        public DateTime SignedTime
        {
            get
            {
                return (DateTime)GetValue(SignedTimeProperty);
            }
            set
            {
                SetValue(SignedTimeProperty, value);
            }
        }

        /// <summary>
        /// Every call in this class passes nameof(SignatureData).
        /// </summary>
        protected void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
