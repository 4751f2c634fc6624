using Microsoft.AspNetCore.Mvc;

namespace example
{
    /// <summary>The mod's controller, found by the server only through webUtils.MarkAssemblyForMvc.</summary>
    public class HelloController : ControllerBase
    {
        [HttpGet("example/hello/{name}")]
        public string Hello(string name) => $"Hello, {name}! Your name has {name.Length} letters.";
    }
}
