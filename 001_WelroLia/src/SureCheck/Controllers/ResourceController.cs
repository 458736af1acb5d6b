/*
 * Returns, to authorized callers only, the names of the entries at the root of the injected file
 * provider, sorted with the default string comparer. Responses are never cached.
 */
using System.Linq;
using WelroLia;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;

namespace SureCheck.Controllers
{
    [Route("api/[controller]")]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    public class ResourceController : Controller
    {
        readonly IFileProvider fileProvider;

        public ResourceController(IFileProvider fileProvider)
        {
            this.fileProvider = fileProvider;
        }

        [HttpGet]
        public IActionResult Get()
        {
            if (!HttpSecurity.Authorized(HttpContext))
            {
                return Unauthorized();
            }

            // An empty path means the provider's root, so an empty root gives 200 with an empty
            // list.
            return Ok(fileProvider.GetDirectoryContents("").Select(f => f.Name).OrderBy(s => s));
        }
    }
}
