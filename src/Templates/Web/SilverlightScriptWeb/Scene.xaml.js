if (!window.$safeprojectname$)
    window.$safeprojectname$ = {};

$safeprojectname$.Scene = {
    onLoaded: function (sender, eventArgs) {
    }
};
