// Site allocation page: shows the chosen user, ticks the sites already allocated to him, and
// posts the user id with the newly ticked sites (repeated "Name") to AllocateEmpSite.
// Needs site.js and a global empBase ("/Employee/").

function allocMessage(text) {
    document.getElementById('message').textContent = text;
}

function loadUser(id) {
    var form = document.getElementById('allocForm');
    form.querySelectorAll('input[name=Name]').forEach(function (box) {
        box.checked = false;
        box.disabled = false;
    });
    document.getElementById('allocUser').textContent = '';
    if (!id) return;
    getJson(empBase + 'GetbyID', { ID: id }, function (user) {
        document.getElementById('allocUser').textContent = user && user.User_ID
            ? user.User_Name + ' (' + user.Email_Id + ', ' + user.Usertype + ')'
            : 'No such user';
    });
    fetch(empBase + 'BindAllotedsite?ID=' + encodeURIComponent(id), { credentials: 'same-origin' })
        .then(function (r) { return r.json(); })
        .then(function (allocated) {
            (allocated || []).forEach(function (site) {
                var box = form.querySelector('input[name=Name][value="' + site.ID + '"]');
                if (box) { box.checked = true; box.disabled = true; }
            });
        });
}

function allocateSites(form) {
    var pairs = [['User_ID', form.elements['User_ID'].value]];
    form.querySelectorAll('input[name=Name]:checked:not(:disabled)').forEach(function (box) {
        pairs.push(['Name', box.value]);
    });
    if (!form.elements['User_ID'].value) { allocMessage('Please Select User'); return false; }
    if (pairs.length === 1) { allocMessage('Please Select Checklist Site'); return false; }
    getJson(empBase + 'AllocateEmpSite', pairs, function (reply) {
        if (reply === 'UserAllocationSite') location.href = empBase + 'UserAllocationSite';
        else allocMessage('The sites could not be allocated.');
    });
    return false;
}

document.addEventListener('DOMContentLoaded', function () {
    var id = document.getElementById('User_ID');
    if (id && id.value) loadUser(id.value);
});
