// Plain helpers shared by the SOLVEREN pages.

// Calls a page method (POST Page.aspx/method with JSON) and hands its result to done.
function callPage(method, args, done) {
    var request = new XMLHttpRequest();
    request.open('POST', location.pathname + '/' + method);
    request.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
    request.onload = function () {
        var answer = request.status == 200 && request.responseText ? JSON.parse(request.responseText).d : 'Error ' + request.status;
        if (done) done(answer);
    };
    request.send(JSON.stringify(args || {}));
}

function val(id) { return document.getElementById(id).value; }
function show(id, html) { document.getElementById(id).innerHTML = html; }
function reloadIf(expected) { return function (answer) { if (answer == expected) location.reload(); else show('result', 'Failed: ' + answer); }; }

// The values of the ticked boxes of a class, each followed by a comma.
function ticked(cls) {
    return Array.prototype.map.call(document.querySelectorAll('input.' + cls + ':checked'), function (box) { return box.value + ','; }).join('');
}

// Posts an editor's named fields as key=value pairs joined by &. An unticked box is left out, or sends its
// data-unchecked value; values are URL-encoded.
function postSettings(url, cls, done) {
    var pairs = [];
    Array.prototype.forEach.call(document.querySelectorAll('.' + cls), function (field) {
        var value = field.value;
        if (!field.name) return;
        if (field.type == 'checkbox' && !field.checked) {
            if (!field.getAttribute('data-unchecked')) return;
            value = field.getAttribute('data-unchecked');
        }
        pairs.push(field.name + '=' + encodeURIComponent(value));
    });
    var request = new XMLHttpRequest();
    request.open('POST', url);
    request.onload = function () { done(request.responseText); };
    request.send(pairs.join('&'));
}

// Column chooser: a tick box per named grid column; the chosen columns are stored with the page's ColumnDisplay
// method, and only they are shown (all when none is stored).
function setupColumns(gridId) {
    var grid = document.getElementById(gridId);
    if (!grid) return;
    var headers = Array.prototype.map.call(grid.rows[0].cells, function (cell) { return cell.textContent.trim(); });
    callPage('ColumnDisplay', { action: 'get' }, function (stored) {
        var chosen = stored ? stored.split(',').filter(String) : [];
        var chooser = '';
        headers.forEach(function (name, i) {
            var visible = !name || chosen.length == 0 || chosen.indexOf(name) >= 0;
            Array.prototype.forEach.call(grid.rows, function (row) { if (row.cells[i]) row.cells[i].style.display = visible ? '' : 'none'; });
            if (name) chooser += '<label><input type="checkbox" class="columnChoice" value="' + name + '" ' + (visible ? 'checked' : '') + ' />' + name + '</label> ';
        });
        show('columnChooser', chooser + '<button type="button" onclick="saveColumns(\'' + gridId + '\')">Show these columns</button>');
    });
}

function saveColumns(gridId) {
    callPage('ColumnDisplay', { action: 'set', values: ticked('columnChoice').split(',').filter(String) }, function () { setupColumns(gridId); });
}
