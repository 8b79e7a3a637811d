/* Stand-in for InternetGetCookie of IE's cookie store (wininet.dll), which Mono can't load here.
 * Built into libwininet.so beside the assemblies, where Mono finds it for "wininet.dll".
 * It returns the cookies kept for the URL's host in the plain cookie file that TORRENTBAR_COOKIES
 * names: one cookie a line, "host<TAB>name=value". The cookies of a host are joined with "; ".
 * With too small a buffer it returns FALSE and the size needed, terminator included. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int InternetGetCookie(const char *url, const char *name, char *data, unsigned int *size)
{
	char host[256], line[4096], found[8192] = "";
	const char *start = strstr(url, "://"), *path = getenv("TORRENTBAR_COOKIES");
	size_t length;
	FILE *file;

	(void)name;
	start = start ? start + 3 : url;
	length = strcspn(start, ":/?#");
	if (length >= sizeof host || path == NULL || (file = fopen(path, "r")) == NULL) {
		return 0;
	}
	memcpy(host, start, length);
	host[length] = '\0';
	while (fgets(line, sizeof line, file)) {
		char *tab = strchr(line, '\t');
		line[strcspn(line, "\r\n")] = '\0';
		if (tab == NULL || (size_t)(tab - line) != length || strncmp(line, host, length) != 0)
			continue;
		if (strlen(found) + strlen(tab + 1) + 3 > sizeof found)
			break;
		if (found[0] != '\0')
			strcat(found, "; ");
		strcat(found, tab + 1);
	}
	fclose(file);
	if (found[0] == '\0') {
		return 0;
	}
	if (data == NULL || *size < strlen(found) + 1) {
		*size = strlen(found) + 1;
		return 0;
	}
	strcpy(data, found);
	*size = strlen(found);
	return 1;
}
