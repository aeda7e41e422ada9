//prints the html of the page at the url given, or says so and exits with 1 when it does not load
var page = require ('webpage').create ();
var url = require ('system').args[1];

page.open (url, function (status) {
	if (status !== 'success') {
		console.error ('Could not load ' + url);
		phantom.exit (1);
		return;
	}
	console.log (page.content);
	phantom.exit (0);
});
