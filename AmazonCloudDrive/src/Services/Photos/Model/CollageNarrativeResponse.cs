/*
 * Request and response shapes for a collage narrative call. The request sends node ids as
 * "nodeList". The response nests collageNarrative, then nodes, and each node pairs a FocalBox with
 * the node's PhotoNode details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class CollageNarrativeRequest
    {
        /// <summary>
        /// Rejects a null array but accepts an empty one. The array reference is kept as given, and
        /// the JSON serializer still writes out the get-only property.
        /// </summary>
        public CollageNarrativeRequest(string[] nodeList)
        {
            if (nodeList == null)
            {
                throw new ArgumentNullException(nameof(nodeList));
            }

            NodeList = nodeList;
        }

        [JsonProperty("nodeList")]
        public string[] NodeList { get; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class CollageNarrativeResponse
    {
        [JsonProperty("collageNarrative")]
        public CollageNarrative Collage { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class CollageNarrative
    {
        [JsonProperty("nodes")]
        public List<NodeNarrative> Nodes { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class NodeNarrative
    {
        [JsonProperty("focalBox")]
        public FocalBox FocalBox { get; set; }

        [JsonProperty("nodeInfo")]
        public PhotoNode NodeInfo { get; set; }
    }

    /// <summary>
    /// Four doubles taken straight from height, width, top and left; nothing here scales them or
    /// checks their range.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class FocalBox
    {
        [JsonProperty("height")]
        public double HeightRatio { get; set; }

        [JsonProperty("width")]
        public double WidthRatio { get; set; }

        [JsonProperty("top")]
        public double TopRatio { get; set; }

        [JsonProperty("left")]
        public double LeftRatio { get; set; }
    }
}
