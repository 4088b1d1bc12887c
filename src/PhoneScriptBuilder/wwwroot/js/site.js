// The browser functions that the page calls through IJSRuntime.

function saveAsFile(fileName, base64) {
    var link = document.createElement("a");
    link.download = fileName;
    link.href = "data:application/octet-stream;base64," + base64;
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
}

// Places a submenu under its button, where the button now stands after the container's scrolling.
function opensubmenu(buttonId, submenuId, containerId) {
    var button = document.getElementById(buttonId);
    var submenu = document.getElementById(submenuId);
    if (!button || !submenu || !document.getElementById(containerId)) {
        return;
    }
    var rect = button.getBoundingClientRect();
    submenu.style.top = rect.bottom + "px";
    submenu.style.left = rect.left + "px";
}

function opensubmenuintable(buttonId, submenuId, containerId) {
    opensubmenu(buttonId, submenuId, containerId);
}

function DataCollectionRequiredAlert() {
    alert("An answer is required before moving on.");
}

function NoSpacesAllowedAlert() {
    alert("Spaces are not allowed in a variable name.");
}

function NoDuplicatesAllowedAlert() {
    alert("This variable name is already in use.");
}

function Variablecantbeblank() {
    alert("The variable name can't be blank.");
}

function MustChooseAllValuesAlert() {
    alert("Choose a value for every database field.");
}

function CantchangevariableAlert(panelIndex, navigationText) {
    alert("This variable can't be changed: a condition on panel " + panelIndex + ", navigation \"" + navigationText + "\" uses it.");
}

function CantdeletevariableAlert(panelIndex, navigationText) {
    alert("This variable can't be deleted: a condition on panel " + panelIndex + ", navigation \"" + navigationText + "\" uses it.");
}
