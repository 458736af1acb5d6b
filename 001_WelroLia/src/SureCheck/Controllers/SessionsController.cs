/*
 * HTTP API for diagnostic sessions: POST queues a run, GET lists all sessions or returns one, and
 * PUT with cancel=true cancels the running one. Every action checks authorization first. All
 * requests share one static SessionRunner, and each controller instance hands it the injected
 * framework, so sessions start running only after the first request has built a controller.
 */
namespace SureCheck.Controllers
{
	using Microsoft.AspNetCore.Mvc;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SureCheck.Models;
	using ToolFrameworkPackage;

	[Route("api/sessions")]
	[ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
	public class SessionsController : Controller
	{
		const string rootRoute = "/api/sessions";    
		/// <summary>
		/// Static, so one queue and one background loop serve every request for the whole process.
		/// </summary>
		static SessionRunner sessionRunner = new SessionRunner();

		public SessionsController(IToolFramework framework) : base()
		{
			sessionRunner.Framework = framework;
		}

		// POST api/sessions
		[HttpPost]
		[ProducesResponseType(202, Type = typeof(SessionModel))]
		[ProducesResponseType(400)]
		[ProducesResponseType(401)]
		[Route("")]
		public IActionResult Post([FromBody]IList<ToolStatus> tests, [FromQuery]string sessionId = null, [FromQuery]int launchPoint = 0)
		{
			if (!WelroLia.HttpSecurity.Authorized(HttpContext)) return Unauthorized();

			if (tests == null) return BadRequest();
			if (!sessionRunner.TestsAreSupported(tests)) return BadRequest($"Cannot execute unknown or non-applicable diagnostics");

			string newSessionId;
			if (!string.IsNullOrEmpty(sessionId))
			{
				// Duplicates are checked ignoring case, and only against the at most ten sessions
				// the runner still holds.
				if (sessionRunner.Sessions.FirstOrDefault(x => x.Id.Equals(sessionId, StringComparison.OrdinalIgnoreCase)) != null)
				{
					return BadRequest($@"Supplied sessionId {sessionId} already used.");
				}

				newSessionId = sessionId;
			}
			else
			{
				// no session provide create one
				newSessionId = Guid.NewGuid().ToString();
			}
            
			// A null Status marks the session as queued for the runner.
			SessionModel sessionModel = new SessionModel()
			{
				Id = newSessionId,
				Description = "IXVEVO diagnostics session",
				StartTime = DateTime.Now,
				Url = $"{rootRoute}/{newSessionId}",
				Tests = tests,
				Status = null,
				SessionData = new ToolFrameworkPackage.SessionData()
				{
					LaunchPoint = launchPoint,
					SessionId = newSessionId,
                }
			};

			sessionRunner.AddSession(sessionModel);

			// Returns 202 with the session's Url as the location. The run happens later on the
			// runner's loop.
			return Accepted(sessionModel.Url, sessionModel);
		}        

		[HttpGet]
		[ProducesResponseType(200, Type = typeof(List<SessionModel>))]
		[ProducesResponseType(401)]
		[Route("")]
		public IActionResult Get()
		{
			if (!WelroLia.HttpSecurity.Authorized(HttpContext)) return Unauthorized();

			// The runner's copy is oldest first, so the response lists the newest first.
			return Ok(sessionRunner.Sessions.Reverse());
		}

		[HttpGet]
		[ProducesResponseType(200, Type = typeof(SessionModel))]
		[ProducesResponseType(401)]
		[ProducesResponseType(404)]
		[Route("{id}")]
		public IActionResult Get(string id)
		{
			if (!WelroLia.HttpSecurity.Authorized(HttpContext)) return Unauthorized();

			// The id lookup here is exact and case-sensitive.
			SessionModel session = sessionRunner.GetSession(id);
			if (session == null)
			{
				return NotFound();
			}

			return Ok(session);
		}

		// this is to support cancel.
		[HttpPut]
		[ProducesResponseType(201, Type = typeof(SessionModel))]
		[ProducesResponseType(401)]
		[ProducesResponseType(404)]
		[Route("{id}")]
		public IActionResult Put(string id, [FromQuery]bool cancel = false)
		{
			if (!WelroLia.HttpSecurity.Authorized(HttpContext)) return Unauthorized();

			SessionModel session = sessionRunner.GetSession(id);
			if (session == null)
			{
				return NotFound();
			}

			if (cancel)
			{
				// This has an effect only when the session is the one running now.
				sessionRunner.CancelSession(session);
			}

			// Answers 201 whether or not cancel was requested or took effect.
			return Created(session.Url, session);
		}
	}
}
