/*
 * Three connection strings with no JsonProperty attributes, so JSON keys match property names
 * exactly.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared;

public class BrateVikConnectionData
{
    public string primary { get; set; }
    public string secondary { get; set; }
    public string configUrl { get; set; }
} 
