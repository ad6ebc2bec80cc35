if (!window.$scriptnamespace$)
    window.$scriptnamespace$ = {};

$scriptnamespace$.$safeitemname$ = {
    onLoaded: function (sender, eventArgs) {
    }
};
