using System.Windows;

namespace DraviDor.ReactiveModelView {
    public static class ViewMapping {
        /// <summary>
        /// This translates a view model instance into a view instance
        /// by looking for a DataTemplate with "view:" + FRPViewModel.ViewName
        ///  as the key.
        /// </summary>
        public static object ToView(FRPViewModel vm) {
            if (vm == null) {
                return null;
            }

            // Look up the template resource
            var key = "view:" + vm.ViewName;
            // TryFindResource returns null for a missing key rather than throwing. A missing
            // template is logged, but a resource of the wrong type is not.
            var resource = Application.Current.TryFindResource(key);
            if (resource == null) {
                ViewLogger.Logger.LogWarn("Could not locate resource: " + key);
                return null;
            }
            if (!(resource is DataTemplate)) {
                return null;
            }
            var template = (DataTemplate)resource;
            var inst = template.LoadContent();
            // Only a FrameworkElement gets the view model as its DataContext. Other content is
            // returned without it.
            if (inst is FrameworkElement) {
                ((FrameworkElement)inst).DataContext = vm;
            }
            return inst;
        }
    }
}
