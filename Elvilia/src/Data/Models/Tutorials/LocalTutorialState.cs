/*
 * Keeps the local tutorial progress, serialized as JSON under a snake_case key.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Elvilia.Data.Models.Tutorials
{
    public class LocalTutorialState
    {
        public LocalTutorialState()
        {
        }

        [JsonProperty("template_button_tutorial_state")]
        public string TemplateButtonTutorialState { get; set; }
    }
}
