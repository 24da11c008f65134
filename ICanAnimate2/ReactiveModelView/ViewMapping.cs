/*
 * Finds the view for a view model by looking up the application resource named "view:" plus its
 * ViewName, for example "view:Timeline", and loading it when it is a DataTemplate. The view model
 * becomes the DataContext of the element that results.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Ink;

namespace ICanAnimate2.ReactiveModelView
{
    public static class ViewMapping
    {
        public static Object ToView(FRPViewModel vm)
        {
            if (vm == null) return null;

            string name = "view:"+vm.ViewName;
            // TryFindResource returns null instead of throwing, which leads to the logged warning
            // below.
            object resource = Application.Current.TryFindResource(name);

            if(resource == null)
            {
                ViewLogger.Logger.LogWarn("Could not locate resource: "+name);
                return null;
            }


            // A resource that exists but is not a DataTemplate yields null without a warning.
            if (!(resource is DataTemplate)) return null;
            DataTemplate template = (DataTemplate)resource;
            DependencyObject o = template.LoadContent();

            // Content that is not a FrameworkElement is returned without a DataContext.
            if (o is FrameworkElement)
            {
                ((FrameworkElement)o).DataContext = vm;
            }

            return o;
        }
    }
}
