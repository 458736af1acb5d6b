/* Reads the version, the framework status and the loaded tests from the local web API, whose
   address the window's scripting object gives, and shows them. The checked tests are staged and
   run with Run, the run is stopped with Cancel, and while it goes on the status is read each
   second. */
(function () {
    var baseUri = window.external && window.external.BaseUri ? window.external.BaseUri : "";
    var states = ["ReadyToInstall", "ReadyToExecute", "Running", "Cancelling", "Cancelled", "Aborting", "Aborted", "ExecutionPassed", "ExecutionFailed"];
    var timer = null;
    function send(method, path, done) {
        var request = new XMLHttpRequest();
        request.onreadystatechange = function () {
            if (request.readyState === 4 && request.status >= 200 && request.status < 300 && done) { done(request.responseText); }
        };
        request.open(method, baseUri + "/api/" + path, true);
        request.send();
    }
    function get(path, done) { send("GET", path, done); }
    function showStatus(text) {
        var status = JSON.parse(text);
        var lines = [status.executing ? "Running" : "Idle"];
        for (var i = 0; i < status.statuses.length; i++) {
            lines.push(status.statuses[i].name + ": " + states[status.statuses[i].state] + " " + status.statuses[i].percentComplete + "%");
        }
        document.getElementById("status").innerText = lines.join("\n");
        if (status.executing && timer === null) {
            timer = window.setInterval(window.invokeHdwListener, 1000);
        } else if (!status.executing && timer !== null) {
            window.clearInterval(timer);
            timer = null;
        }
    }
    function load() {
        get("version", function (text) { document.getElementById("version").innerText = text; });
        get("status", showStatus);
        get("load", function (text) {
            var list = document.getElementById("tests");
            var tests = JSON.parse(text);
            list.innerHTML = "";
            for (var i = 0; i < tests.length; i++) {
                var item = document.createElement("li");
                var box = document.createElement("input");
                box.type = "checkbox";
                box.value = tests[i].id;
                item.appendChild(box);
                item.appendChild(document.createTextNode(" " + tests[i].name));
                list.appendChild(item);
            }
        });
        document.getElementById("run").onclick = run;
        document.getElementById("cancel").onclick = function () { send("PUT", "cancel", window.invokeHdwListener); };
    }
    /* Stages the checked tests one after another, then starts the run. */
    function run() {
        var boxes = document.getElementById("tests").getElementsByTagName("input");
        var ids = [];
        for (var i = 0; i < boxes.length; i++) {
            if (boxes[i].checked) { ids.push(boxes[i].value); }
        }
        function next() {
            if (ids.length === 0) { send("PUT", "execute", window.invokeHdwListener); }
            else { send("PUT", "stage/" + ids.shift(), next); }
        }
        next();
    }
    window.invokeHdwListener = function () { get("status", showStatus); };
    window.invokeTestResultPromptListener = window.invokeHdwListener;
    window.invokeComPropertyUpdated = window.invokeHdwListener;
    if (document.readyState === "complete") { load(); } else { window.onload = load; }
})();
