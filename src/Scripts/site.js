// Helpers for the pages that fill their drop-downs from the portal's JSON actions.
// The page's anti-forgery token, where it has one, goes with every post.
function getJson(url, data, done) {
    var body = new URLSearchParams(data || {}), token = document.querySelector('input[name="__RequestVerificationToken"]');
    if (token) body.set(token.name, token.value);
    fetch(url, {
        method: 'POST',
        headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
        body: body,
        credentials: 'same-origin'
    }).then(function (r) { return r.text(); }).then(function (text) { done(text ? JSON.parse(text) : null); });
}

function fillSelect(select, items, valueKey, textKey, placeholder) {
    select = typeof select === 'string' ? document.getElementById(select) : select;
    select.innerHTML = '';
    if (placeholder) select.add(new Option(placeholder, placeholder));
    (items || []).forEach(function (item) { select.add(new Option(item[textKey], item[valueKey])); });
}
