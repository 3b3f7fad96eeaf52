/*
 * Lets any WPF element carry a list of pipes, each of which copies whatever value reaches its
 * Source into its Target. DataPiping holds the attached collection, and DataPipe does the copying
 * in its Source change callback. Source and Target are dependency properties, so the value can be
 * bound in on one side and read out on the other.
 */
using System.Windows;

namespace SydeLix.MultiFamily.Commons
{
    public class DataPiping
    {
        /// <summary>
        /// Registered under the name "DataPipes" and reached only through SetDataPipes and
        /// GetDataPipes. The default is null, so GetDataPipes returns null until a collection has
        /// been set.
        /// </summary>
        private static readonly DependencyProperty DataPipesProperty =
        DependencyProperty.RegisterAttached("DataPipes", typeof(DataPipeCollection),
        typeof(DataPiping), new UIPropertyMetadata(null));
        public static void SetDataPipes(DependencyObject o, DataPipeCollection value)
        {
            o.SetValue(DataPipesProperty, value);
        }
        public static DataPipeCollection GetDataPipes(DependencyObject o)
        {
            return (DataPipeCollection)o.GetValue(DataPipesProperty);
        }
    }

    public class DataPipeCollection : FreezableCollection<DataPipe> { }
    public class DataPipe : Freezable
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(object), typeof(DataPipe), new FrameworkPropertyMetadata(null, OnSourceChanged));
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataPipe)d).OnSourceChanged(e);
        }
        /// <summary>
        /// The copy runs only when Source actually changes. A value written to Target directly
        /// stays in place until the next Source change overwrites it.
        /// </summary>
        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            Target = e.NewValue;
        }
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(object), typeof(DataPipe), new FrameworkPropertyMetadata(null));
        public object Target
        {
            get { return GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        /// <summary>
        /// Freezable requires this override so it can clone and freeze the pipe; it returns a
        /// fresh, empty pipe.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DataPipe();
        }
    }
}
