// Stand-in for the UI component library's menu, context menu, tree view and upload client scripts:
// client objects with the documented members the pages use (found with $find), wired through
// document-level listeners, so they can be created before their elements exist.
(function (S) {
    if (S.Menu) return;
    function elem(t) { return t && t.nodeType !== 1 ? t.parentNode : t; }
    function up(t, selector) { t = elem(t); return t && t.closest ? t.closest(selector) : null; }
    function owner(el, selector) { var root = up(el, selector); return root ? S.objects[root.id] || null : null; }
    function post(uid, arg) { if (typeof window.__doPostBack === 'function') window.__doPostBack(uid, arg); }
    function Client(id, options) { this._id = id; this._o = options; }
    Client.prototype.get_id = function () { return this._id; };
    Client.prototype.get_element = function () { return document.getElementById(this._id); };
    function derive(ctor, members) {
        ctor.prototype = Object.create(Client.prototype);
        for (var k in members) ctor.prototype[k] = members[k];
        return ctor;
    }

    // ---- Menu / context menu: items are <li class="rmItem" data-index data-value data-postback>.
    function MenuItem(menu, li) { this._menu = menu; this._li = li; }
    MenuItem.prototype = {
        get_menu: function () { return this._menu; },
        get_element: function () { return this._li; },
        get_text: function () { return this._li.textContent; },
        get_value: function () { return this._li.getAttribute('data-value'); },
        get_index: function () { return +this._li.getAttribute('data-index'); },
        get_postBack: function () { return this._li.getAttribute('data-postback') === '1'; }
    };
    var Menu = S.Menu = derive(function (id, options) { Client.call(this, id, options); }, {
        get_items: function () {
            var menu = this, items = [];
            Array.prototype.forEach.call(this.get_element().querySelectorAll('li.rmItem'), function (li) { items.push(new MenuItem(menu, li)); });
            return items;
        },
        findItemByValue: function (value) {
            var items = this.get_items();
            for (var i = 0; i < items.length; i++) if (items[i].get_value() === value) return items[i];
            return null;
        },
        get_visible: function () { return this.get_element().style.display !== 'none'; },
        // Shows the menu at the event's page coordinates and suppresses the browser's menu.
        show: function (e) {
            e = e || window.event || {};
            if (e.preventDefault) e.preventDefault();
            var x = e.pageX != null ? e.pageX : (e.clientX || 0) + window.pageXOffset;
            var y = e.pageY != null ? e.pageY : (e.clientY || 0) + window.pageYOffset;
            this.showAt(x, y);
        },
        showAt: function (x, y) {
            var el = this.get_element();
            el.style.display = 'block';
            if (!this._o.context) return;
            var parent = el.offsetParent, ox = 0, oy = 0;
            if (parent && parent !== document.body && parent !== document.documentElement) {
                var r = parent.getBoundingClientRect();
                ox = r.left + window.pageXOffset + parent.clientLeft - parent.scrollLeft;
                oy = r.top + window.pageYOffset + parent.clientTop - parent.scrollTop;
            }
            el.style.left = (x - ox) + 'px';
            el.style.top = (y - oy) + 'px';
        },
        hide: function () {
            var el = this.get_element();
            if (!el || el.style.display === 'none') return;
            el.style.display = 'none';
            S.raise(this._o.hidden, this, S.args({}));
        },
        _click: function (li, e) {
            var item = new MenuItem(this, li);
            e.preventDefault();
            var args = S.raise(this._o.clicking, this, S.args({
                get_item: function () { return item; }, get_domEvent: function () { return e; } }));
            // The form is submitted before the menu hides, so a hidden handler cannot change what is posted.
            if (!args.get_cancel() && item.get_postBack()) post(this._o.uid, String(item.get_index()));
            if (this._o.context) this.hide();
        }
    });

    // A click or right click outside a shown context menu hides it (capture phase: before any handler shows one).
    function hideMenus(e) {
        for (var id in S.objects) {
            var m = S.objects[id], el = m instanceof Menu && m._o.context ? m.get_element() : null;
            if (el && !el.contains(elem(e.target))) m.hide();
        }
    }
    document.addEventListener('click', hideMenus, true);
    document.addEventListener('contextmenu', hideMenus, true);

    // ---- Tree view: <li class="rtLI" data-value> holding div.rtRow (expander, img, span.rtIn) and a child <ul>.
    function Node(tree, li) { this._tree = tree; this._li = li; }
    Node.prototype = {
        get_treeView: function () { return this._tree; },
        get_element: function () { return this._li; },
        get_value: function () { return this._li.getAttribute('data-value'); },
        get_text: function () { var s = this._span(), i = s.querySelector('input'); return i ? i.defaultValue : s.textContent; },
        get_selected: function () { return this._span().classList.contains('rtSelected'); },
        // The parent node, or the tree for a root node.
        get_parent: function () { var li = this._li.parentNode.parentNode; return li.classList.contains('rtLI') ? new Node(this._tree, li) : this._tree; },
        _row: function () { return this._li.firstElementChild; },
        _span: function () { return this._row().querySelector('.rtIn'); },
        select: function () {
            Array.prototype.forEach.call(this._tree.get_element().querySelectorAll('.rtSelected'), function (s) { s.classList.remove('rtSelected'); });
            this._span().classList.add('rtSelected');
        },
        toggle: function () {
            var ul = this._li.lastElementChild, row = this._row();
            if (!ul || ul.tagName !== 'UL') return;
            var open = ul.style.display === 'none', x = row.querySelector('[data-act]'), img = row.querySelector('img[data-eimg]');
            ul.style.display = open ? '' : 'none';
            if (x) { x.className = open ? 'rtMinus' : 'rtPlus'; x.textContent = open ? '\u2212' : '+'; }
            if (img) img.src = img.getAttribute(open ? 'data-eimg' : 'data-img');
        },
        // Replaces the text with an input; Enter or blur with a changed text posts "Edit|value|text", Escape cancels.
        startEdit: function () {
            var tree = this._tree, value = this.get_value(), span = this._span();
            if (!tree._o.edit || span.querySelector('input')) return;
            var old = span.textContent, input = document.createElement('input'), done = false;
            input.type = 'text';
            input.className = 'rtEdit';
            input.value = input.defaultValue = old;
            function end(commit) {
                if (done) return;
                done = true;
                var text = input.value;
                span.textContent = old;
                if (commit && text && text !== old) post(tree._o.uid, 'Edit|' + value + '|' + text);
            }
            input.addEventListener('keydown', function (e) {
                if (e.key === 'Enter' || e.keyCode === 13) { e.preventDefault(); end(true); }
                else if (e.key === 'Escape' || e.keyCode === 27) { e.preventDefault(); end(false); }
            });
            input.addEventListener('blur', function () { end(true); });
            span.textContent = '';
            span.appendChild(input);
            input.focus();
            input.select();
        }
    };
    S.TreeView = derive(function (id, options) { Client.call(this, id, options); }, {
        _all: function () { return this.get_element().querySelectorAll('li.rtLI'); },
        get_allNodes: function () { var t = this; return Array.prototype.map.call(this._all(), function (li) { return new Node(t, li); }); },
        get_selectedNode: function () { var s = this.get_element().querySelector('.rtSelected'); return s ? new Node(this, up(s, 'li.rtLI')) : null; },
        findNodeByValue: function (value) {
            var all = this._all();
            for (var i = 0; i < all.length; i++) if (all[i].getAttribute('data-value') === value) return new Node(this, all[i]);
            return null;
        }
    });
    function nodeAt(target) {
        var row = up(target, '.RadTreeView .rtRow'), tree = row && owner(row, '.RadTreeView');
        return tree ? new Node(tree, row.parentNode) : null;
    }
    function nodeArgs(node, e, more) {
        var members = { get_node: function () { return node; }, get_domEvent: function () { return e; } };
        for (var k in more || {}) members[k] = more[k];
        return S.args(members);
    }

    document.addEventListener('click', function (e) {
        var t = elem(e.target), li = up(t, '.RadMenu li.rmItem'), menu = li && owner(li, '.RadMenu');
        if (menu) return menu._click(li, e);
        var add = up(t, '.RadUpload .ruAdd');
        if (add) return addFileInput(add);
        var node = nodeAt(t);
        if (!node || up(t, 'input')) return;
        var tree = node.get_treeView(), act = up(t, '[data-act]');
        if (act) return act.getAttribute('data-act') === 'expand' ? post(tree._o.uid, 'Expand|' + node.get_value()) : node.toggle();
        if (!S.raise(tree._o.clicking, tree, nodeArgs(node, e)).get_cancel()) {
            node.select();
            post(tree._o.uid, 'Click|' + node.get_value());
        }
    });
    document.addEventListener('contextmenu', function (e) {
        var node = nodeAt(e.target);
        if (!node) return;
        e.preventDefault();
        S.raise(node.get_treeView()._o.menu, node.get_treeView(), nodeArgs(node, e));
    });

    // Drag and drop (HTML5): dropping a node on another raises OnClientNodeDropping on the source tree only.
    var dragged = null;
    document.addEventListener('dragstart', function (e) {
        var node = nodeAt(e.target);
        dragged = node && node.get_treeView()._o.dnd && !up(e.target, 'input') ? node : null;
        if (dragged && e.dataTransfer) {
            try { e.dataTransfer.setData('text/plain', dragged.get_value()); e.dataTransfer.effectAllowed = 'move'; } catch (x) { }
        }
    });
    document.addEventListener('dragover', function (e) { if (dragged && nodeAt(e.target)) e.preventDefault(); });
    document.addEventListener('dragend', function () { dragged = null; });
    document.addEventListener('drop', function (e) {
        var source = dragged, dest = source && nodeAt(e.target), tree = source && source.get_treeView();
        dragged = null;
        if (!dest) return;
        e.preventDefault();
        if (dest.get_element() === source.get_element()) return;
        S.raise(tree._o.dropping, tree, S.args({
            get_sourceNode: function () { return source; }, get_sourceNodes: function () { return [source]; },
            get_destNode: function () { return dest; }, get_htmlElement: function () { return elem(e.target); },
            get_dropPosition: function () { return 'over'; }, get_domEvent: function () { return e; } }));
    });

    // ---- Upload: the "Add" button inserts another file input named data-name + data-next before itself.
    function addFileInput(button) {
        var n = +button.getAttribute('data-next'), wrap = document.createElement('div'), input = document.createElement('input');
        wrap.className = 'ruFileWrap';
        input.type = 'file';
        input.name = button.getAttribute('data-name') + n;
        input.id = button.getAttribute('data-id') + n;
        wrap.appendChild(input);
        button.parentNode.insertBefore(wrap, button);
        button.setAttribute('data-next', String(n + 1));
    }
})(window.TelerikStub);
