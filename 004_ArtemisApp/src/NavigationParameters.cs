/*
 * Navigation parameters that can start empty, come from a query string, or come from an existing
 * dictionary; ParametersBase handles the parsing and storage.
 */
using Artemis.App.Helpers;
using Artemis.App.Services;
using System.Collections.Generic;

namespace Artemis.App
{
    public class NavigationParameters : ParametersBase, INavigationParameters
    {
        private readonly Dictionary<string, object> _internalParameters = new Dictionary<string, object>();

        public NavigationParameters() : base() { }
        public NavigationParameters(string query) : base(query) { }
        /// <summary>
        /// The parameterless base constructor runs implicitly first, then FromParameters loads the
        /// given entries.
        /// </summary>
        public NavigationParameters(IDictionary<string, object> parameters) {
            FromParameters(parameters);
        }


    }
}
