// Stand-in for MvvmCross: types the app's LinkerPleaseInclude files construct (and the view lookup builder
// the setup uses), written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    /// <summary>Kept for the linker file.</summary>
    public class MvxSettings
    {
        public MvxSettings()
        {
        }
    }

    /// <summary>Kept for the linker file.</summary>
    public class MvxStringToTypeParser
    {
        public MvxStringToTypeParser()
        {
        }
    }
}

namespace MvvmCross.Plugin
{
    public interface IMvxPluginConfiguration
    {
    }

    /// <summary>Kept for the linker file; the app loads no plugins.</summary>
    public class MvxPluginManager
    {
        public MvxPluginManager(Func<Type, IMvxPluginConfiguration> configurationSource)
        {
            ConfigurationSource = configurationSource;
        }

        public Func<Type, IMvxPluginConfiguration> ConfigurationSource { get; }
    }
}

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelByNameLookup
    {
    }

    public interface IMvxNameMapping
    {
    }

    /// <summary>Kept for the linker file.</summary>
    public class MvxViewModelByNameLookup : IMvxViewModelByNameLookup
    {
        public MvxViewModelByNameLookup()
        {
        }
    }

    /// <summary>Kept for the linker files.</summary>
    public class MvxViewModelViewTypeFinder
    {
        public MvxViewModelViewTypeFinder(IMvxViewModelByNameLookup viewModelByNameLookup, IMvxNameMapping viewToViewModelNameMapping)
        {
        }
    }

    /// <summary>Kept for the linker file.</summary>
    public class MvxStringDictionaryNavigationSerializer
    {
        public MvxStringDictionaryNavigationSerializer()
        {
        }
    }

    /// <summary>Kept for the linker file.</summary>
    public class MvxChildViewModelCache
    {
        public MvxChildViewModelCache()
        {
        }
    }

    /// <summary>Finds views by convention: every concrete class implementing IMvxView&lt;TViewModel&gt; is a
    /// view for TViewModel. When several views claim one view model, the one named after it
    /// (LoginViewModel: LoginPage or LoginView) wins, then a page (a name ending in Page), then the
    /// first by full name.</summary>
    public class MvxViewModelViewLookupBuilder
    {
        public MvxViewModelViewLookupBuilder()
        {
        }

        public virtual IDictionary<Type, Type> Build(IEnumerable<Assembly> sourceAssemblies)
        {
            var candidates = new List<KeyValuePair<Type, Type>>();
            foreach (var assembly in sourceAssemblies ?? Enumerable.Empty<Assembly>())
            {
                foreach (var viewType in LoadableTypes(assembly))
                {
                    if (!viewType.IsClass || viewType.IsAbstract || viewType.ContainsGenericParameters)
                        continue;
                    foreach (var viewModelType in ViewModelTypesOf(viewType))
                        candidates.Add(new KeyValuePair<Type, Type>(viewModelType, viewType));
                }
            }

            return candidates
                .GroupBy(c => c.Key)
                .ToDictionary(g => g.Key, g => g.Select(c => c.Value)
                    .OrderByDescending(v => IsNamedAfter(v, g.Key))
                    .ThenByDescending(v => v.Name.EndsWith("Page", StringComparison.Ordinal))
                    .ThenBy(v => v.FullName, StringComparer.Ordinal)
                    .First());
        }

        private static IEnumerable<Type> ViewModelTypesOf(Type viewType)
        {
            try
            {
                return viewType.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxView<>))
                    .Select(i => i.GetGenericArguments()[0])
                    .Where(t => !t.IsGenericParameter && !t.IsInterface && !t.IsAbstract)
                    .ToArray();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException || ex is ReflectionTypeLoadException)
            {
                return Array.Empty<Type>();
            }
        }

        private static bool IsNamedAfter(Type viewType, Type viewModelType)
        {
            var stem = viewModelType.Name.EndsWith("ViewModel", StringComparison.Ordinal)
                ? viewModelType.Name.Substring(0, viewModelType.Name.Length - "ViewModel".Length)
                : viewModelType.Name;
            return viewType.Name == stem + "Page" || viewType.Name == stem + "View";
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
