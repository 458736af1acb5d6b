/* Reads the version, the framework status and the loaded tests from the local web API, whose
   address the window's scripting object gives, and shows them. */
(function () {
    var baseUri = window.external && window.external.BaseUri ? window.external.BaseUri : "";
    function get(path, done) {
        var request = new XMLHttpRequest();
        request.onreadystatechange = function () {
            if (request.readyState === 4 && request.status === 200) { done(request.responseText); }
        };
        request.open("GET", baseUri + "/api/" + path, true);
        request.send();
    }
    function load() {
        get("version", function (text) { document.getElementById("version").innerText = text; });
        get("status", function (text) { document.getElementById("status").innerText = text; });
        get("load", function (text) {
            var list = document.getElementById("tests");
            var tests = JSON.parse(text);
            list.innerHTML = "";
            for (var i = 0; i < tests.length; i++) {
                var item = document.createElement("li");
                item.innerText = tests[i].name;
                list.appendChild(item);
            }
        });
    }
    window.invokeHdwListener = function () { get("status", function (text) { document.getElementById("status").innerText = text; }); };
    window.invokeTestResultPromptListener = window.invokeHdwListener;
    window.invokeComPropertyUpdated = window.invokeHdwListener;
    if (document.readyState === "complete") { load(); } else { window.onload = load; }
})();
