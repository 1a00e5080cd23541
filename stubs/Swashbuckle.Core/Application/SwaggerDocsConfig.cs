// Part of the classic Swashbuckle stand-in (stubs/Swashbuckle.Core): the settings EnableSwagger's callback fills.
using System;
using System.Collections.Generic;

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        private readonly List<string> _xmlCommentsPaths = new List<string>();

        /// <summary>The API version served at "swagger/docs/{version}".</summary>
        public string Version { get; private set; } = "v1";

        public string Title { get; private set; } = "API";

        public IReadOnlyList<string> XmlCommentsPaths => _xmlCommentsPaths;

        public void SingleApiVersion(string version, string title)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            Title = title;
        }

        /// <summary>Takes summaries of controllers, actions, parameters and model properties from an XML doc file.</summary>
        public void IncludeXmlComments(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            _xmlCommentsPaths.Add(filePath);
        }
    }
}
