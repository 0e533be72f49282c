// Location pages (states, districts, cities, areas). The page's form saves through the
// Location JSON actions, which answer with a message; the table's Edit and Delete buttons
// load and delete a row by its id. Needs site.js and a global locBase ("/Location/").

function locMessage(text) {
    document.getElementById('message').textContent = typeof text === 'string' ? text : 'The request failed.';
}

// After a change that worked, reload the list and show the message there.
function locAfterWrite(text) {
    if (typeof text === 'string' && / Successfully$/.test(text) && text.indexOf(' Not ') < 0) {
        sessionStorage.setItem('locMessage', text);
        location.reload();
    } else {
        // A failed write (e.g. a name already in use) answers with no message.
        locMessage(typeof text === 'string' ? text : 'Not saved: the name is already in use, or a choice is missing.');
    }
}

// Posts the whole form to the add action, or to the update action when the hidden id is set.
function locSave(form, idName, addAction, updateAction) {
    var id = form.elements[idName].value;
    getJson(locBase + (id && id !== '0' ? updateAction : addAction), new FormData(form), locAfterWrite);
    return false;
}

// Fills the form's fields from the record the action returns (field name = property name).
function locEdit(form, action, id, filled) {
    getJson(locBase + action, { ID: id }, function (record) {
        if (!record) { locMessage(null); return; }
        Array.prototype.forEach.call(form.elements, function (el) {
            if (el.name && record[el.name] != null) el.value = record[el.name];
        });
        if (filled) filled(record);
    });
}

function locDelete(action, id) {
    if (confirm('Delete this record?')) getJson(locBase + action, { ID: id }, locAfterWrite);
}

function locClear(form, idName) {
    form.reset();
    form.elements[idName].value = '0';
    locMessage('');
}

window.addEventListener('unhandledrejection', function () { locMessage(null); });
document.addEventListener('DOMContentLoaded', function () {
    var text = sessionStorage.getItem('locMessage');
    if (text) { sessionStorage.removeItem('locMessage'); locMessage(text); }
});
