// The client script of the screens: posting events, grid pages, lookups and the document viewer.
function ZZForm() { return document.forms['frmGlobal']; }

function ZZPost(eventStatus) {
  var form = ZZForm();
  form.ZZEventStatus.value = eventStatus;
  form.submit();
}

function ZZPage(name, page, pages) {
  for (var p = 1; p <= pages; p++) {
    document.getElementById(name + '_' + p).style.display = (p == page) ? '' : 'none';
  }
}

function ZZLookup(code) {
  var form = ZZForm();
  return 'ZZLookup.ashx?u=' + form.ZZXUID_CODE.value + '&l=' + form.LOGON_LANG.value + '&c=' + encodeURIComponent(code);
}

function ZZBrowse(code, field) {
  window.open(ZZLookup(code) + '&f=' + field, 'ZZLookup', 'width=480,height=520,scrollbars=yes');
}

function ZZPick(field, value) {
  var box = ZZForm()[field];
  box.value = value;
  if (box.onblur) box.onblur();
}

function RefreshData(code, mode, field) {
  var value = ZZForm()[field].value, view = document.getElementById(field + '_View');
  if (value == '') { view.textContent = ''; return; }
  var request = new XMLHttpRequest();
  request.open('GET', ZZLookup(code) + '&v=' + encodeURIComponent(value));
  request.onload = function () { view.textContent = request.responseText; };
  request.send();
}

function llViewer(code, uid, file) {
  if (file == '') return;
  var frame = document.createElement('iframe');
  frame.src = 'PrintableDocument.ashx?Txt_UID_CODE=' + uid + '&Txt_FileURL=' + file;
  frame.style.cssText = 'width:100%;height:600px';
  document.body.appendChild(frame);
}

function ZZXWindow() {
  document.getElementsByName('ZZDocViewer')[0].style.height = (window.innerHeight - 10) + 'px';
}
