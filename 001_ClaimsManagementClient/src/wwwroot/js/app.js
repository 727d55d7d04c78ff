// Functions the client calls through IJSRuntime.
window.cultureCookie = {
    get: () => document.cookie.split('; ').find(c => c.startsWith('.AspNetCore.Culture='))?.substring('.AspNetCore.Culture='.length) ?? ''
};

// Stand-in for the analytics identify call: records nothing and sends nothing.
window.fsIdentify = (email, name, userType) => { };

window.blazorOpen = (url, target) => window.open(url, target);

window.triggerFileDownload = async (fileName, url, tenantId, accessToken) => {
    const response = await fetch(url, { headers: { 'x-tenant-key': tenantId, 'Authorization': 'Bearer ' + accessToken } });
    if (!response.ok) {
        return;
    }
    const link = document.createElement('a');
    link.href = URL.createObjectURL(await response.blob());
    link.download = fileName;
    link.click();
    URL.revokeObjectURL(link.href);
};

let notificationsService = null;

window.SetNotificationsService = (objRef) => { notificationsService = objRef; return ''; };

window.addNotification = (notification) => {
    const item = document.createElement('li');
    item.textContent = notification.text;
    if (notification.url) {
        item.onclick = () => window.location.assign(notification.url);
    }
    document.querySelector('#notifications ul').prepend(item);
};

window.attachLoadNotificationsHandlers = (notifications) => {
    document.querySelector('#notifications ul').replaceChildren();
    notifications.filter(n => !n.dismissed).forEach(window.addNotification);
};

window.attachClearAllNotificationsHandlers = () => {
    document.getElementById('clear-all-notifications').onclick = async () => {
        document.querySelector('#notifications ul').replaceChildren();
        await notificationsService?.invokeMethodAsync('DismissAllNotifications');
    };
};
