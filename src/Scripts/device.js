// Page scripts for devices, device allocation and inventory (uses getJson/fillSelect of site.js).

// GET url?data and put the returned HTML (a partial view) into the element with id target.
function loadPartial(url, data, target) {
    fetch(url + '?' + new URLSearchParams(data), { credentials: 'same-origin' })
        .then(function (r) { return r.text(); })
        .then(function (html) { document.getElementById(target).innerHTML = html; });
}

// GET for the JSON actions marked [HttpGet] (getJson of site.js posts).
function getJsonByGet(url, data, done) {
    fetch(url + '?' + new URLSearchParams(data), { credentials: 'same-origin' })
        .then(function (r) { return r.json(); }).then(done);
}

// Employee/DeviceEmpAllocation: the "allocate a device" box of one user.
function openAllocation(userId) {
    document.getElementById('allocUserId').value = userId;
    document.getElementById('allocMessage').textContent = '';
    document.getElementById('allocation').hidden = false;
    getJson('/Employee/GetbyEmpID', { ID: userId }, function (u) {
        document.getElementById('allocUser').textContent = u ? u.User_Name + ' (' + u.Usertype + ', ' + u.Email_Id + ')' : '';
    });
    getJsonByGet('/Employee/BindAllotedsite', { ID: userId }, function (sites) {
        fillSelect('allocSite', sites, 'Name', 'Name');
        loadSiteDevices();
    });
}

function loadSiteDevices() {
    var site = document.getElementById('allocSite').value;
    var devices = document.getElementById('allocDevice');
    var fill = function (items) {
        fillSelect(devices, items, 'DeviceID', 'DeviceNumber');
        devices.add(new Option('Select Device', '0'), 0);
        devices.value = '0';
    };
    if (!site) { fill([]); return; }
    getJson('/Employee/BindDeviceBySite', { Sitename: site }, fill);
}

function allocateDevice() {
    if (!document.getElementById('allocSite').value) {
        document.getElementById('allocMessage').textContent = 'The user has no site: allocate a site first.';
        return;
    }
    getJson('/Employee/DeviceAllocate', {
        Site: document.getElementById('allocSite').value,
        Deviceid: document.getElementById('allocDevice').value,
        Userid: document.getElementById('allocUserId').value
    }, function (message) {
        document.getElementById('allocMessage').textContent = message;
    });
}

function closeAllocation() {
    document.getElementById('allocation').hidden = true;
}
