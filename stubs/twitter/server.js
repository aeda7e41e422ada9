// twitter.com stand-in: node server.js PORT LISTS.json serves /OWNER/lists/LIST/members (also as a proxy's whole URL)
// with the members that LISTS.json gives under "OWNER/LIST"; any other page is a 404
var http = require ('http'), lists = require (require ('path').resolve (process.argv[3]));

http.createServer (function (request, response) {
	var match = /^(?:https?:\/\/[^\/]*)?\/([^\/]+)\/lists\/([^\/?]+)\/members/.exec (request.url);
	var names = match && lists[match[1] + '/' + match[2]];
	if (!names) {
		response.writeHead (404);
		response.end ();
		return;
	}
	response.writeHead (200, { 'Content-Type': 'text/html; charset=utf-8' });
	response.end ('<html><body><ol>' + names.map (function (name) {
		return '<li class="js-stream-item"><a class="js-user-profile-link" href="/' + name + '">@' + name + '</a></li>';
	}).join ('') + '</ol></body></html>');
}).listen (process.argv[2], '127.0.0.1', function () {
	console.log ('Twitter stand-in on http://127.0.0.1:' + process.argv[2]);
});
