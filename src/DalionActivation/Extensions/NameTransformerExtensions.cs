/*
 * Adds two view-lookup extensions to Caliburn.Micro's name-based view location. AddDesignRule adds
 * a NameTransformer rule that maps a view model whose class name starts with "Design" to candidate
 * view names without that prefix. AddBaseClassesRule wraps ViewLocator.LocateTypeForModelType so
 * that a model with no view of its own falls back to the views of its base classes. Both change
 * global locator state, so they only affect lookups made after they are called.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Windows;
using System.Runtime.CompilerServices;
using System;

namespace Caldato.DalionActivation.Extensions
{
    public static class NameTransformerExtensions
    {
        /// <summary>
        /// Правила разрешения имен для интерфейсных классов
        /// Например: 
        /// Design/DesignTestViewModel -> Design/TestViewModel; Design/TestView
        /// Design/DesignTestViewModel -> Desing/Views/TestView
        /// </summary>
        /// <param name="transformer"></param>
        public static void AddDesignRule(this NameTransformer transformer)
        {
            // Example for "Shop.Design.DesignTestViewModel": nsroot is "Shop.", nsstem is empty,
            // nsleaf is "Design.", nsfull is "Shop.Design." and basename is "Test". The candidates
            // are then "Shop.Design.Test", "Shop.Design.TestView", "Shop.Views.Test" and
            // "Shop.Views.TestView", and the last two drop the leaf namespace. The third argument
            // is the global filter that a name must match before the rule is tried.
            transformer.AddRule(
                @"(?<nsfull>((?<nsroot>[A-Za-z_]\w*\.)(?<nsstem>([A-Za-z_]\w*\.)*))?(?<nsleaf>[A-Za-z_]\w*\.))?(?<prefix>Design)(?<basename>[A-Za-z_]\w*)(?<suffix>ViewModel$)",
                new List<string>
                {
			        "${nsfull}${basename}",
			        "${nsfull}${basename}View",
			        "${nsroot}${nsstem}Views.${basename}",
                     "${nsroot}${nsstem}Views.${basename}View"
                },
                @"(.*\.)*Design\.\Design\w*ViewModel$");
        }

        /// <summary>
        /// Поиск View по базовым классам модели представления,
        /// если для самой модели View не найден
        /// </summary>
        /// <param name="transformer"></param>
        public static void AddBaseClassesRule(this NameTransformer transformer)
        {
            // The locator that is current when this method is called is captured, so each call
            // wraps whatever was installed before it.
            Func<Type, DependencyObject, object, Type> defaultLocator = ViewLocator.LocateTypeForModelType;

            ViewLocator.LocateTypeForModelType = (modelType, displayLocation, context) =>
            {
                var returnType = defaultLocator(modelType, displayLocation, context);

                // Walks up the inheritance chain. For FooViewModel derived from BarViewModel it
                // tries FooViewModel, then BarViewModel, and so on, stopping after object has been
                // tried. It returns whatever the last lookup gave.
                while (returnType == null && modelType != typeof(object))
                {
                    modelType = modelType.BaseType;
                    returnType = defaultLocator(modelType, displayLocation, context);
                }

                return returnType;
            };
        }
    }
}
