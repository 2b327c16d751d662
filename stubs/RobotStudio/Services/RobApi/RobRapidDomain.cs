// Stand-in for RobotStudio's SDK: the controller's RAPID symbols and data values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Controllers.RapidDomain;

namespace RobotStudio.Services.RobApi
{
    public enum RobSymbolSearchMethod
    {
        Default
    }

    public enum RobSymbolType
    {
        Constant
    }

    public class RobSymbolSearchProperties
    {
        public string DataType { get; set; }
        public bool GlobalVisibility { get; set; }
        public bool Recursive { get; set; }
        public RobSymbolSearchMethod SearchMethod { get; set; }
        public RobSymbolType SymbolTypes { get; set; }
        public string Url { get; set; }
    }

    /// <summary>A RAPID symbol, e.g. Url "/RAPID/T_ROB1/Module1/tool1", DataType "tooldata"; Name is the last Url part.</summary>
    public class RobSymbol
    {
        public string Url { get; set; }
        public string DataType { get; set; }
        public string Name => Url.Substring(Url.LastIndexOf('/') + 1);
    }

    public class RobRapidChangeData
    {
    }

    public class RobRapidDomain
    {
        public List<RobSymbol> Symbols { get; } = new List<RobSymbol>();

        /// <summary>The RAPID modules (PC SDK view) of the controller's tasks.</summary>
        public List<Module> Modules { get; } = new List<Module>();

        /// <summary>Symbols whose Url starts with props.Url and whose data type is props.DataType (when given).</summary>
        public Task<RobSymbol[]> SearchSymbols(RobSymbolSearchProperties props)
        {
            return Task.FromResult(Symbols.Where(s =>
                (props.Url == null || s.Url.StartsWith(props.Url, StringComparison.OrdinalIgnoreCase))
                && (props.DataType == null || string.Equals(s.DataType, props.DataType, StringComparison.OrdinalIgnoreCase))).ToArray());
        }

        /// <summary>The RAPID data does not change here, so the callback is never called.</summary>
        public Task SubscribeOnChange(Action<RobControllerConnection, RobRapidChangeData> callback) => Task.CompletedTask;
    }

    /// <summary>RAPID data values keyed by Url (e.g. "/RAPID/T_ROB1/Module1/tool1") or other RobData Url.</summary>
    public class RobDataDomain
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Task<string> GetValue(string url)
        {
            if (!Values.TryGetValue(url, out string value))
                throw new RobApiException($"Data '{url}' not found.");
            return Task.FromResult(value);
        }

        public Task<string> TryGetValue(string url) => Task.FromResult(Values.TryGetValue(url, out string value) ? value : null);
    }
}
