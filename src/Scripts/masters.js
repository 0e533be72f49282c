// Page scripts for the masters: rates, passes, receipt numbers and the managers' site filters.
// Needs site.js (getJson, fillSelect).

// Manager lists: replaces the list under `target` with the partial the site filter asks for.
function loadPartial(url, target) {
    fetch(url, { credentials: 'same-origin' })
        .then(function (r) { return r.text(); })
        .then(function (html) { document.getElementById(target).innerHTML = html; });
}

// Rate add/edit: the pro-rate fields apply to every site that is not a flat-rate site.
function showProRate() {
    var type = document.getElementById('SiteType').value;
    document.getElementById('SiteTypeText').textContent = type;
    document.getElementById('prorate').style.display = type && type !== 'FlatRate' ? '' : 'none';
}

// Rate add/edit: learns the chosen site's type, which the form posts back in SiteType.
function rateSiteChanged(url) {
    var site = document.getElementById('SiteName').value;
    if (site === 'Please Select Site') {
        document.getElementById('SiteType').value = '';
        showProRate();
        return;
    }
    getJson(url, { Sitename1: site }, function (list) {
        document.getElementById('SiteType').value = list && list.length ? list[0].SiteType : '';
        showProRate();
    });
}

// Add pass: VehicesTypes_ID follows the chosen vehicle type; 0 stands for "none chosen".
function passVehicleChanged(select) {
    var option = select.options[select.selectedIndex];
    document.getElementById('VehicesTypes_ID').value = option ? option.getAttribute('data-id') : '0';
}

// Receipt numbers (needs a global receiptBase, "/ReceiptNo/"): the form saves through the JSON
// actions, which answer with a message; after a change that worked the list is reloaded.
function receiptMessage(text) {
    document.getElementById('message').textContent = typeof text === 'string' ? text : 'The request failed.';
}

function receiptAfterWrite(text) {
    if (typeof text === 'string' && / Successfully$/.test(text) && text.indexOf(' Not ') < 0) {
        sessionStorage.setItem('receiptMessage', text);
        location.reload();
    } else {
        receiptMessage(text);
    }
}

function receiptLoadSites(selected) {
    getJson(receiptBase + 'BindSite', {}, function (sites) {
        fillSelect('SiteName', sites, 'SiteName', 'SiteName', 'Please Select Site');
        if (selected) document.getElementById('SiteName').value = selected;
    });
}

function receiptSave(form) {
    var id = form.elements.ReceiptNo_ID.value;
    fetch(receiptBase + (id && id !== '0' ? 'UpdateDetails' : 'AddDetails'), {
        method: 'POST', body: new URLSearchParams(new FormData(form)), credentials: 'same-origin'
    }).then(function (r) { return r.ok ? r.json() : null; })
        .then(receiptAfterWrite, function () { receiptMessage(null); });
    return false;
}

function receiptEdit(id) {
    getJson(receiptBase + 'GetDetails', { ID: id }, function (record) {
        if (!record) { receiptMessage(null); return; }
        var form = document.getElementById('receiptForm');
        form.elements.ReceiptNo_ID.value = record.ReceiptNo_ID;
        form.elements.ReceiptNumbers.value = record.ReceiptNumbers;
        form.elements.SiteName.value = record.SiteName;
    });
}

function receiptDelete(id) {
    if (confirm('Delete this receipt number?')) getJson(receiptBase + 'DeleteDetails', { ID: id }, receiptAfterWrite);
}

function receiptClear(form) {
    form.reset();
    form.elements.ReceiptNo_ID.value = '0';
}

(function () {
    var saved = sessionStorage.getItem('receiptMessage');
    if (saved && document.getElementById('message')) {
        sessionStorage.removeItem('receiptMessage');
        receiptMessage(saved);
    }
})();
