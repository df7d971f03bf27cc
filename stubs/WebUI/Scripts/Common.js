// Stand-in for the UI component library's client base: a registry of the client objects that the
// stand-in controls create, found with $find(clientId) as in the library's documented client API,
// and cancellable event arguments for the client handlers that a page names.
var TelerikStub = window.TelerikStub || {
    objects: {},

    register: function (id, obj) {
        this.objects[id] = obj;
        return obj;
    },

    // Event arguments: the members given, plus set_cancel/get_cancel.
    args: function (members) {
        var cancel = false;
        members.set_cancel = function (value) { cancel = value; };
        members.get_cancel = function () { return cancel; };
        return members;
    },

    // Calls the global function that a server property names, if there is one; returns the args.
    raise: function (handlerName, sender, args) {
        if (handlerName && typeof window[handlerName] === 'function') {
            window[handlerName](sender, args);
        }
        return args;
    }
};
window.TelerikStub = TelerikStub;
if (typeof window.$find !== 'function') {
    window.$find = function (id) { return TelerikStub.objects[id] || null; };
}
// The least styling that shows a selection and a shown menu; there are no skins.
(function () {
    var style = document.createElement('style');
    style.textContent = '.rgSelectedRow, .rtSelected { background: #cde; }' +
        ' .RadMenu_Context { background: #fff; border: 1px solid #888; padding: 2px 8px; z-index: 10; } .RadMenu_Context ul { list-style: none; margin: 0; padding: 0; }';
    (document.head || document.documentElement).appendChild(style);
})();
