/* No third-party scripts are used by this page. */
